/*
 * Shared helpers for the SendMail tests. They build settings that reach the local SMTP, SMTPS and
 * POP servers, save a setting through SendMail, drain the folder where the SMTP server stores
 * received mail, and run raw SQL against the test database. Test parallelization is turned off for
 * the whole assembly because the tests share that database, the mail pool and the received-mail
 * folder.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using MimeKit;
using Mivolix.PrintAdmin.SendMail.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mivolix.PrintAdmin.SendMail.Tests
{
    /// <summary>
    /// stubs/start.sh が起動するメールサーバと、テスト用データベースの操作
    /// </summary>
    internal static class TestServers
    {
        /// <summary>
        /// Plain and StartTLS SMTP use 2525, implicit TLS uses 2465 and POP uses 2110. One user and
        /// password serve both the SMTP and the POP logins.
        /// </summary>
        public const int SmtpPort = 2525;
        public const int SmtpsPort = 2465;
        public const int PopPort = 2110;
        public const string User = "printadmin";
        public const string Password = "secret";

        /// <summary>
        /// SMTP サーバが受信メールを保存するフォルダ
        /// </summary>
        public const string MailDirectory = "/tmp/printadmin/mail";

        /// <summary>
        /// 認証方式・暗号化方式ごとに、ローカルのサーバへ接続できる設定を作ります。
        /// </summary>
        public static SMTPConnectionSetting CreateSetting(AuthMethodType authMethod, CryptMethodType cryptMethod)
        {
            SMTPConnectionSetting objSetting = new SMTPConnectionSetting();
            objSetting.SMTPServerAddress = "localhost";
            // Only SSL_TLS switches to the SMTPS port; StartTLS upgrades the connection on the
            // plain port.
            objSetting.SMTPServerPort = cryptMethod == CryptMethodType.SSL_TLS ? SmtpsPort : SmtpPort;
            objSetting.CryptMethod = cryptMethod;
            objSetting.AuthMethod = authMethod;
            objSetting.SenderMailAddress = "printadmin@localhost";
            objSetting.TestSendAddress = "admin@localhost";
            // Login fields are filled only for the chosen method, so with None both the SMTP and
            // the POP login stay at their defaults.
            if (authMethod == AuthMethodType.SMTP_Authentication)
            {
                objSetting.SMTPLoginId = User;
                objSetting.SmtpLoginPassword = Password;
            }
            if (authMethod == AuthMethodType.POPbeforeSMTP)
            {
                objSetting.POPServerAddress = "localhost";
                objSetting.POPServerPort = PopPort;
                objSetting.POPLoginId = User;
                objSetting.PopLoginPassword = Password;
            }
            return objSetting;
        }

        /// <summary>
        /// 設定を保存した SendMail を返します。
        /// </summary>
        public static SendMail SaveSetting(AuthMethodType authMethod, CryptMethodType cryptMethod)
        {
            SendMail objSendMail = new SendMail();
            // Saving goes through SetSMTPConnectionSetting, so the setting is validated and
            // replaces any stored row, as SettingTests checks.
            objSendMail.SetSMTPConnectionSetting(TestServers.CreateSetting(authMethod, cryptMethod));
            return objSendMail;
        }

        /// <summary>
        /// SMTP サーバが受信したメールを読み、受信フォルダを空にします。
        /// </summary>
        public static MimeMessage[] TakeReceivedMail()
        {
            // Sorting by name gives a fixed order. Every file is loaded before any is deleted, and
            // an empty folder gives an empty array.
            string[] strFiles = Directory.GetFiles(MailDirectory).OrderBy(f => f).ToArray();
            MimeMessage[] objMessages = strFiles.Select(f => MimeMessage.Load(f)).ToArray();
            Array.ForEach(strFiles, File.Delete);
            return objMessages;
        }

        /// <summary>
        /// テスト用データベースで SQL を実行し、最初の値を返します。
        /// </summary>
        public static object ExecuteSql(string strSql)
        {
            // Each call opens its own connection from the PrintAdmin connection string and
            // disposes it before returning.
            using (SqliteConnection objConnection = new SqliteConnection(ConfigurationManager.ConnectionStrings["PrintAdmin"].ConnectionString))
            {
                objConnection.Open();
                using (SqliteCommand objCommand = new SqliteCommand(strSql, objConnection))
                {
                    // ExecuteScalar returns the first column of the first row, or null when the
                    // statement yields no rows, as with DELETE or ALTER TABLE.
                    return objCommand.ExecuteScalar();
                }
            }
        }
    }
}
