// スタブ: SQL Server の代わりに SQLite を使う EF6 の設定。構成ファイルの
// <entityFramework codeConfigurationType="Stubs.SqliteEF6.SqliteDbConfiguration, SqliteEF6"> で読み込まれる。
using System.Data.Entity;
using Microsoft.Data.Sqlite;

namespace Stubs.SqliteEF6
{
    /// <summary>
    /// プロバイダー名 Microsoft.Data.Sqlite に ADO.NET のファクトリと EF6 のプロバイダーを登録します。
    /// </summary>
    public class SqliteDbConfiguration : DbConfiguration
    {
        public SqliteDbConfiguration()
        {
            SetProviderFactory(SqliteProviderServices.ProviderInvariantName, SqliteFactory.Instance);
            SetProviderServices(SqliteProviderServices.ProviderInvariantName, SqliteProviderServices.Instance);
        }
    }
}
