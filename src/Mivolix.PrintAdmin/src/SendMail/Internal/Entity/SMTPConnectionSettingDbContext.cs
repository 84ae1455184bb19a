/*
 * Exposes the SMTP connection setting table through Entity Framework as a DbSet. A static factory
 * and two constructors pass either nothing or a caller-supplied DbConnection on to the
 * PrintAdminDbContext base.
 */
using Mivolix.PrintAdmin.Common.Entity;
using Mivolix.PrintAdmin.SendMail.Model;
using System.Data.Common;
using System.Data.Entity;

namespace Mivolix.PrintAdmin.SendMail.Internal.Entity
{
    /// <summary>
    /// 提供一个操作截面的内联数据库的类。
    /// </summary>
    public class SMTPConnectionSettingDbContext : PrintAdminDbContext
    {
        /// <summary>
        /// Returns the same name as the Table attribute on SMTPConnectionSetting, so both refer to
        /// one table.
        /// </summary>
        public static string DBNameSMTPConnectionSetting
        {
            get { return "SMTPConnectionSetting"; }
        }

        /// <summary>
        /// SMTP连接设置表
        /// </summary>
        public DbSet<SMTPConnectionSetting> SMTPConnectionSetting { get; set; }

        /// <summary>
        /// SMTP连接的上下文实例创建设置
        /// </summary>
        /// <returns>SMTP连接设置数据库的上下文实例</returns>
        public static SMTPConnectionSettingDbContext CreateSMTPConnectionSettingDbContextInstance()
        {
            return new SMTPConnectionSettingDbContext();
        }

        public SMTPConnectionSettingDbContext() :
            base()
        {
        }

        public SMTPConnectionSettingDbContext(DbConnection connection) :
            base(connection, true)
        {
        }

    }
}
