/*
 * Sends the jobs waiting in the mail pool: it loads the saved SMTP setting once, then for each job
 * folder deserializes the contents, sends them as text over a new transport and deletes the
 * folder.
 */
using System;
using System.IO;
using Mivolix.PrintAdmin.SendMail.Internal;
using Mivolix.PrintAdmin.SendMail.Model;

namespace Mivolix.PrintAdmin.ReleaseMail
{
    /// <summary>
    /// メールプールのジョブを送信するプログラム（SendMail.ReleaseMail() が起動する）
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// プールの各ジョブをテキスト形式で送信し、そのフォルダを削除します。送信できなかったジョブは次回まで残します。
        /// </summary>
        public static void Main()
        {
            SMTPConnectionSetting objSMTPConnectionSetting = new Mivolix.PrintAdmin.SendMail.SendMail().GetSMTPConnectionSetting();
            foreach (string strJobDirectory in Directory.GetDirectories(MailContents.MailPoolDirectoryPath()))
            {
                try
                {
                    //出力中のジョブ(MailJob.xml なし)は次回に回す
                    MailContents objMailContents = new MailContents().Deserialize(strJobDirectory);
                    if (objMailContents == null)
                    {
                        continue;
                    }
                    SMTPTransport objSMTPTransport = new SMTPTransport(objSMTPConnectionSetting);
                    objSMTPTransport.SendTextMessage(objMailContents);
                    objSMTPTransport.Dispose();
                    // The folder is deleted only after sending has returned, so a job whose send
                    // throws stays in the pool.
                    Directory.Delete(strJobDirectory, true);
                }
                catch (Exception ex)
                {
                    // Catching per job lets a failed job be reported on standard error while the
                    // loop goes on with the rest.
                    Console.Error.WriteLine(strJobDirectory + ": " + ex.Message);
                }
            }
        }
    }
}
