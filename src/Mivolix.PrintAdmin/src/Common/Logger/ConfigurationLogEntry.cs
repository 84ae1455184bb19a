using System.Collections.Generic;
using Mivolix.PrintAdmin.Common.Logger.Enum;

namespace Mivolix.PrintAdmin.Common.Logger
{
    /// <summary>
    /// 構成ログの1件
    /// </summary>
    public class ConfigurationLogEntry
    {
        /// <summary>
        /// 操作種別
        /// </summary>
        public OperationType Operation { get; set; }

        /// <summary>
        /// 変更対象（型名）
        /// </summary>
        public string StrTarget { get; set; }

        /// <summary>
        /// プロパティ名と値（IgnoreLogging のプロパティを除く）
        /// </summary>
        public IDictionary<string, string> ObjValues { get; set; }
    }
}
