using System.Data.Common;
using System.Data.Entity;

namespace Mivolix.PrintAdmin.Common.Entity
{
    /// <summary>
    /// PrintAdmin データベースの DbContext の基底クラス
    /// </summary>
    public class PrintAdminDbContext : DbContext
    {
        /// <summary>
        /// 構成ファイルの接続文字列 PrintAdmin で接続します。
        /// </summary>
        public PrintAdminDbContext() :
            base("name=PrintAdmin")
        {
        }

        /// <summary>
        /// 既存の接続で接続します。
        /// </summary>
        /// <param name="connection">接続</param>
        /// <param name="contextOwnsConnection">コンテキスト破棄時に接続も破棄するか</param>
        public PrintAdminDbContext(DbConnection connection, bool contextOwnsConnection) :
            base(connection, contextOwnsConnection)
        {
        }
    }
}
