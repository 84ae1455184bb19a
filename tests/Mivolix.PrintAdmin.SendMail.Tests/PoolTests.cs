/*
 * Exercises the mail pool. PoolTextMail is expected to leave one job folder per pooled mail, whose
 * MailJob.xml reads back into the same MailContents, and a blank recipient pools nothing.
 * ReleaseMail runs the ReleaseMail program from the install folder, which sends the pooled job
 * through the local test servers and removes its folder. Each test saves a setting and empties the
 * pool first, because all tests share the pool, the database and the received-mail folder.
 */
using System;
using System.IO;
using System.Threading;
using MimeKit;
using Mivolix.PrintAdmin.Common.Config;
using Mivolix.PrintAdmin.Common.Exception;
using Mivolix.PrintAdmin.SendMail.Internal;
using Mivolix.PrintAdmin.SendMail.Model;
using Xunit;
using MsgResource = Mivolix.PrintAdmin.Resources.Resources;

namespace Mivolix.PrintAdmin.SendMail.Tests
{
    /// <summary>
    /// メールプールへの出力と ReleaseMail プログラムによる送信
    /// </summary>
    public class PoolTests
    {
        [Fact]
        public void PoolTextMail_WritesMailJobThatDeserializesEqual()
        {
            // Saving a setting first puts the sender address in the database, and the job read
            // back below expects printadmin@localhost, the sender that CreateSetting sets.
            SendMail objSendMail = TestServers.SaveSetting(AuthMethodType.None, CryptMethodType.None);
            string strPool = EmptyPool();

            objSendMail.PoolTextMail("a@localhost", "pool subject", "pool body", "user1", true);

            // Assert.Single fails unless the call made exactly one job folder. Its name is the job
            // id, which must be 32 lowercase hex digits.
            string strJobId = Path.GetFileName(Assert.Single(Directory.GetDirectories(strPool)));
            Assert.Matches("^[0-9a-f]{32}$", strJobId);
            // The job is read from WorkDirectory/Sendmail/<id>, so this also checks that the
            // pooled id names a folder there holding MailJob.xml.
            string strJobDirectory = Path.Combine(FileSection.Instance.WorkDirectory, "Sendmail", strJobId);
            Assert.True(File.Exists(Path.Combine(strJobDirectory, "MailJob.xml")));
            MailContents objMailContents = new MailContents().Deserialize(strJobDirectory);
            Assert.Equal("printadmin@localhost", objMailContents.StrFrom);
            Assert.Equal(new[] { "a@localhost" }, objMailContents.StrToList);
            Assert.Equal("pool subject", objMailContents.StrSubject);
            Assert.Equal("pool body", objMailContents.StrBody);
            Assert.Equal("user1", objMailContents.StrUserId);
            Assert.True(objMailContents.IsNotice);
        }

        [Fact]
        public void PoolTextMail_BlankRecipientWritesNothingAndEmptySubjectThrows()
        {
            SendMail objSendMail = TestServers.SaveSetting(AuthMethodType.None, CryptMethodType.None);
            string strPool = EmptyPool();

            // A whitespace-only recipient is expected to return without writing a job and without
            // throwing, while an empty subject with a real recipient throws. The pool must stay
            // empty after both calls.
            objSendMail.PoolTextMail(" ", "subject", "body", "user1", false);
            Assert.Throws<PrintAdminArgumentException>(() => objSendMail.PoolTextMail("a@localhost", "", "body", "user1", false));
            Assert.Empty(Directory.GetDirectories(strPool));
        }

        [Fact]
        public void ReleaseMail_StartsProgramThatSendsPooledJobAndRemovesIt()
        {
            // The released job is sent with the setting saved here: SMTP authentication over
            // StartTLS on port 2525.
            SendMail objSendMail = TestServers.SaveSetting(AuthMethodType.SMTP_Authentication, CryptMethodType.StartTLS);
            string strPool = EmptyPool();
            // Drains mail left by earlier tests, so the single message asserted below is the
            // released one.
            TestServers.TakeReceivedMail();
            objSendMail.PoolTextMail("pooled@localhost", "pooled subject", "pooled body", "user1", false);

            objSendMail.ReleaseMail();

            // ReleaseMail hands the job to a separate program, so the test polls for up to 60
            // seconds until the job folder is gone before it reads the received mail.
            Assert.True(SpinWait.SpinUntil(() => 0 == Directory.GetDirectories(strPool).Length, TimeSpan.FromSeconds(60)));
            MimeMessage objMessage = Assert.Single(TestServers.TakeReceivedMail());
            Assert.Equal("pooled@localhost", Assert.Single(objMessage.To.Mailboxes).Address);
            Assert.Equal("pooled subject", objMessage.Subject);
            Assert.Equal("pooled body", objMessage.TextBody.Trim());
        }

        [Fact]
        public void ReleaseMail_NoProgramAtPath_ThrowsExeRunFail()
        {
            string strExePath = Path.Combine(FileSection.Instance.InstallDirectory, "Services", "ReleaseMail.exe");
            // Moving the program aside makes ReleaseMail fail to start it. The finally block moves
            // it back so later tests can still release mail.
            File.Move(strExePath, strExePath + ".moved");
            try
            {
                PrintAdminException objException = Assert.Throws<PrintAdminException>(() => new SendMail().ReleaseMail());
                // The expected message is the resource text formatted with the full program path.
                Assert.Equal(string.Format(MsgResource.r_lSendMailExeRunFail, strExePath), objException.Message);
            }
            finally
            {
                File.Move(strExePath + ".moved", strExePath);
            }
        }

        /// <summary>
        /// メールプールを空にして、そのパスを返します。
        /// </summary>
        private static string EmptyPool()
        {
            // Each job folder is deleted recursively but the pool folder itself stays, so later
            // GetDirectories calls count only jobs made by the test.
            string strPool = MailContents.MailPoolDirectoryPath();
            Array.ForEach(Directory.GetDirectories(strPool), d => Directory.Delete(d, true));
            return strPool;
        }
    }
}
