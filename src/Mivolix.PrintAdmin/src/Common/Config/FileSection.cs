/*
 * Exposes the fileSection element of the program configuration and turns its two required
 * directory settings into absolute paths.
 */
using System;
using System.Configuration;
using System.IO;

namespace Mivolix.PrintAdmin.Common.Config
{
    /// <summary>
    /// 構成ファイルの fileSection（インストール先・作業ディレクトリ）
    /// </summary>
    public class FileSection : ConfigurationSection
    {
        #region Public Property

        /// <summary>
        /// プログラムの構成ファイルから読み込んだセクションを取得します。
        /// </summary>
        public static FileSection Instance
        {
            // The cast gives null rather than throwing when the configuration has no fileSection,
            // so callers must expect null then.
            get { return (FileSection)ConfigurationManager.GetSection("fileSection"); }
        }

        /// <summary>
        /// インストールディレクトリ（相対パスはプログラムのディレクトリが基準）
        /// </summary>
        [ConfigurationProperty("installDirectory", IsRequired = true)]
        public string InstallDirectory
        {
            // Relative values are resolved against the program's base directory, not the current
            // directory; for example "work" under a base of /app/bin/ becomes /app/bin/work, while
            // an absolute value comes back normalised.
            get { return Path.GetFullPath((string)this["installDirectory"], AppContext.BaseDirectory); }
        }

        /// <summary>
        /// 作業ディレクトリ（相対パスはプログラムのディレクトリが基準）
        /// </summary>
        [ConfigurationProperty("workDirectory", IsRequired = true)]
        public string WorkDirectory
        {
            get { return Path.GetFullPath((string)this["workDirectory"], AppContext.BaseDirectory); }
        }

        #endregion
    }
}
