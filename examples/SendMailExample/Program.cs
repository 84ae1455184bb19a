/*
 * Walks through the SendMail API from top to bottom: it builds an SMTP connection setting, checks
 * and saves it, reads it back, sends one text mail directly, then pools a second mail and starts
 * the release step that sends the pool.
 */
using System;
using Mivolix.PrintAdmin.SendMail.Model;

namespace SendMailExample
{
    /// <summary>
    /// SendMail の使用例: 接続設定の検査と保存、テキストメールの送信、メールプールへの出力と送信
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Mivolix.PrintAdmin.SendMail.SendMail objSendMail = new Mivolix.PrintAdmin.SendMail.SendMail();

            SMTPConnectionSetting objSetting = new SMTPConnectionSetting();
            objSetting.SMTPServerAddress = "localhost";
            objSetting.SMTPServerPort = 2525;
            objSetting.CryptMethod = CryptMethodType.StartTLS;
            objSetting.AuthMethod = AuthMethodType.SMTP_Authentication;
            objSetting.SMTPLoginId = "printadmin";
            objSetting.SmtpLoginPassword = "secret";
            objSetting.SenderMailAddress = "printadmin@localhost";
            objSetting.TestSendAddress = "admin@localhost";
            // Nothing is done with the outcome of the check, so the setting below is saved
            // whatever the check finds.
            objSendMail.IsServerConnectionStatus(objSetting);
            objSendMail.SetSMTPConnectionSetting(objSetting);
            Console.WriteLine("saved: " + objSendMail.GetSMTPConnectionSetting().SMTPServerAddress);

            objSendMail.SendTextMail(new string[] { "user@localhost" }, "SendMail example", "Sent by SendTextMail.", null);
            Console.WriteLine("sent a text mail to user@localhost");

            // Pooling only writes the job; it is sent when ReleaseMail runs, which is why the
            // release call comes next.
            objSendMail.PoolTextMail("user@localhost", "SendMail example (pooled)", "Pooled by PoolTextMail, sent by ReleaseMail.", "example", false);
            objSendMail.ReleaseMail();
            Console.WriteLine("pooled a text mail and started ReleaseMail");
        }
    }
}
