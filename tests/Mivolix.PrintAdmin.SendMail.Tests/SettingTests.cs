/*
 * Checks how SendMail stores its single SMTP connection setting row. A first save inserts, a
 * second replaces it, every field reads back equal through a fresh SendMail, and the stored
 * passwords differ from the plain text. The configuration log must record the changes without
 * passwords. The no-row, invalid-setting and unreachable-table errors are covered too, with the
 * table prepared by raw SQL through the PrintAdmin connection string.
 */
using System.Linq;
using System.Reflection;
using Mivolix.PrintAdmin.Common.Exception;
using Mivolix.PrintAdmin.Common.Logger;
using Mivolix.PrintAdmin.Common.Logger.Enum;
using Mivolix.PrintAdmin.SendMail.Model;
using Xunit;
using MsgResource = Mivolix.PrintAdmin.Resources.Resources;

namespace Mivolix.PrintAdmin.SendMail.Tests
{
    /// <summary>
    /// SMTP/POP接続設定の登録・更新・取得と構成ログ
    /// </summary>
    public class SettingTests
    {
        [Fact]
        public void SetSMTPConnectionSetting_InsertsThenUpdatesOneRowWithEncryptedPasswordsAndLogs()
        {
            // Starting from an empty table makes the first save an insert.
            TestServers.ExecuteSql("DELETE FROM \"SMTPConnectionSetting\"");
            SendMail objSendMail = new SendMail();
            SMTPConnectionSetting objFirst = TestServers.CreateSetting(AuthMethodType.POPbeforeSMTP, CryptMethodType.StartTLS);
            objFirst.SMTPLoginId = "smtp-user";
            objFirst.SmtpLoginPassword = "smtp-pass";
            objSendMail.SetSMTPConnectionSetting(objFirst);
            AssertSaved(objFirst);
            // Raw column values are compared with the plain passwords. objFirst's POP password is
            // TestServers.Password because CreateSetting fills the POP login for POPbeforeSMTP.
            Assert.NotEqual("smtp-pass", TestServers.ExecuteSql("SELECT \"SMTPLoginPassword\" FROM \"SMTPConnectionSetting\""));
            Assert.NotEqual(TestServers.Password, TestServers.ExecuteSql("SELECT \"POPLoginPassword\" FROM \"SMTPConnectionSetting\""));

            SMTPConnectionSetting objSecond = TestServers.CreateSetting(AuthMethodType.SMTP_Authentication, CryptMethodType.SSL_TLS);
            objSecond.SMTPServerAddress = "127.0.0.1";
            objSecond.TestSendAddress = "other@localhost";
            objSendMail.SetSMTPConnectionSetting(objSecond);
            AssertSaved(objSecond);
            // SQLite returns COUNT(*) as a 64-bit integer, hence 1L. The second save must not add
            // a row.
            Assert.Equal(1L, TestServers.ExecuteSql("SELECT COUNT(*) FROM \"SMTPConnectionSetting\""));

            // The second save logs the old row as DELETE and then the new values as UPDATE, so
            // LogEntry[1] still holds localhost and LogEntry[2] holds 127.0.0.1.
            Assert.Equal(new[] { OperationType.INSERT, OperationType.DELETE, OperationType.UPDATE }, objSendMail.LogEntry.Select(e => e.Operation));
            Assert.Equal("localhost", objSendMail.LogEntry[1].ObjValues["SMTPServerAddress"]);
            Assert.Equal("127.0.0.1", objSendMail.LogEntry[2].ObjValues["SMTPServerAddress"]);
            foreach (ConfigurationLogEntry objEntry in objSendMail.LogEntry)
            {
                // No entry may carry a key containing Password, or a value equal to either plain
                // password.
                Assert.DoesNotContain(objEntry.ObjValues, v => v.Key.Contains("Password") || v.Value == "smtp-pass" || v.Value == TestServers.Password);
            }
        }

        [Fact]
        public void Settings_NoRowInvalidSettingAndUnreachableDatabase_Throw()
        {
            TestServers.ExecuteSql("DELETE FROM \"SMTPConnectionSetting\"");
            SendMail objSendMail = new SendMail();
            Assert.Throws<PrintAdminNoDataException>(() => objSendMail.GetSMTPConnectionSetting());
            // An all-default setting is refused as an argument error.
            Assert.Throws<PrintAdminArgumentException>(() => objSendMail.SetSMTPConnectionSetting(new SMTPConnectionSetting()));

            // Renaming the table makes the next save fail at the database. The finally block
            // renames it back so later tests find the table.
            TestServers.ExecuteSql("ALTER TABLE \"SMTPConnectionSetting\" RENAME TO \"Unreachable\"");
            try
            {
                PrintAdminException objException = Assert.Throws<PrintAdminException>(() => objSendMail.SetSMTPConnectionSetting(TestServers.CreateSetting(AuthMethodType.None, CryptMethodType.None)));
                // The expected message is the resource text formatted with the table name.
                Assert.Equal(string.Format(MsgResource.r_lSendMailDBError, "SMTPConnectionSetting"), objException.Message);
            }
            finally
            {
                TestServers.ExecuteSql("ALTER TABLE \"Unreachable\" RENAME TO \"SMTPConnectionSetting\"");
            }
        }

        /// <summary>
        /// 別のインスタンスで読み直した設定が、保存した設定と全項目等しいことを確認します。
        /// </summary>
        private static void AssertSaved(SMTPConnectionSetting objExpected)
        {
            // A new SendMail reads the row, so the values come back through a different instance
            // from the one that saved them.
            SMTPConnectionSetting objActual = new SendMail().GetSMTPConnectionSetting();
            // Every public property except Id is compared, so passwords must read back as plain
            // text even though they are stored in another form.
            foreach (PropertyInfo objProperty in typeof(SMTPConnectionSetting).GetProperties().Where(p => p.Name != "Id"))
            {
                Assert.Equal(objProperty.GetValue(objExpected), objProperty.GetValue(objActual));
            }
        }
    }
}
