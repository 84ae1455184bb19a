using System.Collections.Generic;

namespace Mivolix.PrintAdmin.Common.Logger
{
    /// <summary>
    /// 構成ログを持つクラス
    /// </summary>
    public interface IConfigurationLoggable
    {
        /// <summary>
        /// 構成ログを取得します。
        /// </summary>
        IList<ConfigurationLogEntry> LogEntry { get; }
    }
}
