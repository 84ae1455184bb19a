/*
 * Sends real mail through the SMTP and POP servers that stubs/start.sh starts, then reads it back
 * from the folder the SMTP server writes to. Covered are text and HTML mail with attachments, the
 * test mail, connection checks for several auth and crypt pairings, and the exceptions for bad
 * credentials, a wrong port and a missing attachment. Each sending test drains the received-mail
 * folder first with TakeReceivedMail, so Assert.Single sees only its own message.
 */
using System.IO;
using System.Linq;
using MimeKit;
using Mivolix.PrintAdmin.Common.Exception;
using Mivolix.PrintAdmin.SendMail.Internal;
using Mivolix.PrintAdmin.SendMail.Model;
using Mivolix.PrintAdmin.SendMail.Model.Exception;
using Xunit;
using MsgResource = Mivolix.PrintAdmin.Resources.Resources;

namespace Mivolix.PrintAdmin.SendMail.Tests
{
    /// <summary>
    /// stubs/start.sh のメールサーバへの接続検査と送信
    /// </summary>
    public class SendTests
    {
        [Fact]
        public void SendTextMail_SendsOneMessageToEveryRecipientWithAttachment()
        {
            SendMail objSendMail = TestServers.SaveSetting(AuthMethodType.SMTP_Authentication, CryptMethodType.StartTLS);
            string strFile = Path.GetTempFileName();
            File.WriteAllText(strFile, "attached content");
            TestServers.TakeReceivedMail();

            // The blank middle recipient is expected to be dropped. The result is one message
            // addressed to both real recipients, not one message each.
            objSendMail.SendTextMail(new string[] { "a@localhost", " ", "b@localhost" }, "text subject", "text body", new MailAttachmentDto[] { new MailAttachmentDto { StrFilePath = strFile } });

            MimeMessage objMessage = Assert.Single(TestServers.TakeReceivedMail());
            Assert.Equal(new[] { "a@localhost", "b@localhost" }, objMessage.To.Mailboxes.Select(m => m.Address));
            Assert.Equal("text subject", objMessage.Subject);
            Assert.Equal("text body", objMessage.TextBody.Trim());
            MimePart objAttachment = Assert.Single(objMessage.Attachments.OfType<MimePart>());
            // The decoded content of the attachment must equal the text written to the temp file.
            Assert.Equal("attached content", new StreamReader(objAttachment.Content.Open()).ReadToEnd());
        }

        [Fact]
        public void SendHtmlMail_SendsContentIdAttachmentInlineAndOtherAsAttachment()
        {
            SendMail objSendMail = TestServers.SaveSetting(AuthMethodType.None, CryptMethodType.None);
            string strImage = Path.GetTempFileName();
            string strFile = Path.GetTempFileName();
            TestServers.TakeReceivedMail();

            // The first attachment has content id logo, matching the cid: reference in the body,
            // so it should go inline. The second has no content id, so it should go as a normal
            // attachment named after its file.
            objSendMail.SendHtmlMail(new string[] { "a@localhost" }, "html subject", "<p><img src=\"cid:logo\"></p>",
                new MailAttachmentDto[] { new MailAttachmentDto { StrFilePath = strImage, StrContentId = "logo" }, new MailAttachmentDto { StrFilePath = strFile } });

            MimeMessage objMessage = Assert.Single(TestServers.TakeReceivedMail());
            Assert.Equal("<p><img src=\"cid:logo\"></p>", objMessage.HtmlBody.Trim());
            // Parts without a Content-Disposition header are left out so that the lambdas below,
            // which read ContentDisposition, never see null.
            MimeEntity[] objParts = objMessage.BodyParts.Where(p => p.ContentDisposition != null).ToArray();
            Assert.Contains(objParts, p => p.ContentId == "logo" && p.ContentDisposition.Disposition == ContentDisposition.Inline);
            Assert.Contains(objParts, p => p.ContentDisposition.FileName == Path.GetFileName(strFile) && p.ContentDisposition.Disposition == ContentDisposition.Attachment);
        }

        [Fact]
        public void SendTestMail_SendsResourceTextToTestSendAddress()
        {
            // SSL_TLS makes CreateSetting use port 2465. The setting is passed straight to
            // SendTestMail without being saved.
            SMTPConnectionSetting objSetting = TestServers.CreateSetting(AuthMethodType.SMTP_Authentication, CryptMethodType.SSL_TLS);
            TestServers.TakeReceivedMail();

            new SendMail().SendTestMail(objSetting);

            MimeMessage objMessage = Assert.Single(TestServers.TakeReceivedMail());
            Assert.Equal(objSetting.TestSendAddress, Assert.Single(objMessage.To.Mailboxes).Address);
            // Subject and body are resource texts with the product name filled in.
            Assert.Equal(string.Format(MsgResource.r_TestSubj, MsgResource.r_ProductName), objMessage.Subject);
            Assert.Equal(string.Format(MsgResource.r_mTestMail, MsgResource.r_ProductName), objMessage.TextBody.Trim());

            // A blank test address must be refused with an argument exception.
            objSetting.TestSendAddress = " ";
            Assert.Throws<PrintAdminArgumentException>(() => new SendMail().SendTestMail(objSetting));
        }

        [Theory]
        [InlineData(AuthMethodType.None, CryptMethodType.None)]
        [InlineData(AuthMethodType.SMTP_Authentication, CryptMethodType.None)]
        [InlineData(AuthMethodType.POPbeforeSMTP, CryptMethodType.None)]
        [InlineData(AuthMethodType.SMTP_Authentication, CryptMethodType.SSL_TLS)]
        [InlineData(AuthMethodType.POPbeforeSMTP, CryptMethodType.StartTLS)]
        public void IsServerConnectionStatus_ConnectsWithEachAuthAndCryptMethod(AuthMethodType authMethod, CryptMethodType cryptMethod)
        {
            // The test passes as long as the check throws nothing. The POPbeforeSMTP rows also log
            // in to the POP server on port 2110.
            new SendMail().IsServerConnectionStatus(TestServers.CreateSetting(authMethod, cryptMethod));
        }

        [Fact]
        public void IsServerConnectionStatus_WrongPasswordOrPort_ThrowsConnectionFailed()
        {
            SMTPConnectionSetting objSetting = TestServers.CreateSetting(AuthMethodType.SMTP_Authentication, CryptMethodType.None);
            objSetting.SmtpLoginPassword = "wrong";
            Assert.Throws<SMTPConnectionFailedException>(() => new SendMail().IsServerConnectionStatus(objSetting));

            objSetting = TestServers.CreateSetting(AuthMethodType.None, CryptMethodType.None);
            // Port 2599 is none of the ports CreateSetting uses, so the connection itself is
            // expected to fail.
            objSetting.SMTPServerPort = 2599;
            Assert.Throws<SMTPConnectionFailedException>(() => new SendMail().IsServerConnectionStatus(objSetting));

            objSetting = TestServers.CreateSetting(AuthMethodType.POPbeforeSMTP, CryptMethodType.None);
            // With POP before SMTP, a wrong POP password must surface as the POP exception rather
            // than the SMTP one.
            objSetting.PopLoginPassword = "wrong";
            Assert.Throws<POPConnectionFailedException>(() => new SendMail().IsServerConnectionStatus(objSetting));
        }

        [Fact]
        public void SendTextMail_AttachmentPathNamesNoFile_ThrowsFileNotFound()
        {
            SendMail objSendMail = TestServers.SaveSetting(AuthMethodType.None, CryptMethodType.None);
            // The expected type is the SendMail model's FileNotFoundException. It is qualified
            // because System.IO, which has its own FileNotFoundException, is imported too.
            Assert.Throws<Model.Exception.FileNotFoundException>(() => objSendMail.SendTextMail(new string[] { "a@localhost" }, "subject", "body",
                new MailAttachmentDto[] { new MailAttachmentDto { StrFilePath = "/tmp/printadmin/no-such-file" } }));
        }

        [Fact]
        public void SMTPTransport_MessageBuildFails_ConnectsAndSendsAgain()
        {
            SMTPConnectionSetting objSetting = TestServers.CreateSetting(AuthMethodType.None, CryptMethodType.None);
            // The recipient is not a valid address, so building the text message is expected to
            // fail with an argument exception.
            MailContents objMail = new MailContents { StrFrom = objSetting.SenderMailAddress, StrToList = new string[] { "not an address" }, StrSubject = "again", StrBody = "body" };
            TestServers.TakeReceivedMail();
            using (SMTPTransport objSMTPTransport = new SMTPTransport(objSetting))
            {
                Assert.Throws<PrintAdminArgumentException>(() => objSMTPTransport.SendTextMessage(objMail));
                // After each failure the test calls Connect again and then expects the retry on
                // the same transport to be delivered.
                objSMTPTransport.Connect(objSetting);
                objMail.StrToList = new string[] { "a@localhost" };
                objSMTPTransport.SendTextMessage(objMail);

                // A missing attachment makes the HTML message fail. Setting the list to null lets
                // the retry go out without attachments.
                objMail.ObjAttachmentContentsList = new MailAttachmentDto[] { new MailAttachmentDto { StrFilePath = "/tmp/printadmin/no-such-file" } };
                Assert.Throws<Model.Exception.FileNotFoundException>(() => objSMTPTransport.SendHtmlMessage(objMail));
                objSMTPTransport.Connect(objSetting);
                objMail.ObjAttachmentContentsList = null;
                objSMTPTransport.SendHtmlMessage(objMail);
            }
            // Only the two retries arrive, since the two failed builds send nothing.
            Assert.Equal(2, TestServers.TakeReceivedMail().Length);
        }
    }
}
