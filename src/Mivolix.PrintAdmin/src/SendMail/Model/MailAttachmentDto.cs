using System;

namespace Mivolix.PrintAdmin.SendMail.Model
{
    /// <summary>
    /// Describes one attachment by its file path and the Content-Type and Content-Id to use for its
    /// part.
    /// </summary>
    public class MailAttachmentDto
    {
        /// <summary>
        /// Mail Attachment File Path
        /// </summary>
        public string StrFilePath { get; set; }
        /// <summary>
        /// Mail Attachment Content Type
        /// </summary>
        public string StrContentType { get; set; }
        /// <summary>
        /// Mail Attachment Content Id
        /// </summary>
        public string StrContentId { get; set; }
    }
}
