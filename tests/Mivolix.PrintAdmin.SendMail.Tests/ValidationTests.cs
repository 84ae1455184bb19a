/*
 * Checks argument handling that fails or returns before any mail goes out. It covers each required
 * field of a connection setting, blank-only recipient lists, and missing recipients, subject, body
 * or attachment path in SendTextMail.
 */
using Mivolix.PrintAdmin.Common.Exception;
using Mivolix.PrintAdmin.SendMail.Model;
using Xunit;

namespace Mivolix.PrintAdmin.SendMail.Tests
{
    /// <summary>
    /// サーバを使わない引数チェック
    /// </summary>
    public class ValidationTests
    {
        [Theory]
        [InlineData(AuthMethodType.None, "SMTPServerAddress")]
        [InlineData(AuthMethodType.None, "SenderMailAddress")]
        [InlineData(AuthMethodType.SMTP_Authentication, "SmtpLoginPassword")]
        [InlineData(AuthMethodType.POPbeforeSMTP, "POPServerAddress")]
        [InlineData(AuthMethodType.POPbeforeSMTP, "PopLoginPassword")]
        public void ValidateSmtpConnectionSettingParameter_PassesCompleteAndRefusesMissingField(AuthMethodType authMethod, string strProperty)
        {
            SendMail objSendMail = new SendMail();
            SMTPConnectionSetting objSetting = TestServers.CreateSetting(authMethod, CryptMethodType.None);
            // The complete setting must pass first, so the later failure can only come from the
            // one blanked property.
            objSendMail.ValidateSmtpConnectionSettingParameter(objSetting);

            // The property is found by name through reflection and set to a single space, so
            // whitespace counts as missing. Each data row blanks a field its auth method requires.
            typeof(SMTPConnectionSetting).GetProperty(strProperty).SetValue(objSetting, " ");
            Assert.Throws<PrintAdminArgumentException>(() => objSendMail.ValidateSmtpConnectionSettingParameter(objSetting));
        }

        [Fact]
        public void SendTextMail_OnlyBlankRecipients_ReturnsWithoutReadingSettings()
        {
            // 設定がないので、送信に進めば PrintAdminNoDataException になる
            TestServers.ExecuteSql("DELETE FROM \"SMTPConnectionSetting\"");
            // Empty, blank and null entries all count as no recipient.
            new SendMail().SendTextMail(new string[] { "", " ", null }, "subject", "body", null);
        }

        [Fact]
        public void SendTextMail_RefusesMissingRecipientsSubjectBodyOrAttachmentPath()
        {
            SendMail objSendMail = new SendMail();
            string[] strToList = new string[] { "to@localhost" };
            // An empty list throws, unlike a list of blank entries, which returns quietly.
            Assert.Throws<PrintAdminArgumentException>(() => objSendMail.SendTextMail(new string[0], "subject", "body", null));
            Assert.Throws<PrintAdminArgumentException>(() => objSendMail.SendTextMail(strToList, " ", "body", null));
            Assert.Throws<PrintAdminArgumentException>(() => objSendMail.SendTextMail(strToList, "subject", "", null));
            // An attachment with no file path set is refused as well.
            Assert.Throws<PrintAdminArgumentException>(() => objSendMail.SendTextMail(strToList, "subject", "body", new MailAttachmentDto[] { new MailAttachmentDto() }));
        }
    }
}
