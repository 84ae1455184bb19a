/*
 * Turns a MailContents job into a MimeMessage and sends it through an owned SMTPClientManager,
 * choosing the connect style from an SMTPConnectionSetting. Connect runs either from the second
 * constructor or when called explicitly, and it must succeed before any send because SendMessage
 * needs an open connection. SendTextMessage and SendHtmlMessage build messages the same way; they
 * differ only in the body part and in how attachments are placed. A build failure closes the
 * connection before the exception is raised, so another Connect is needed before the next send.
 */
using System;
using Mivolix.PrintAdmin.Common.Exception;
using Mivolix.PrintAdmin.Resources;
using Mivolix.PrintAdmin.SendMail.Model;
using Mivolix.PrintAdmin.SendMail.Model.Exception;
using MimeKit;
using System.IO;

namespace Mivolix.PrintAdmin.SendMail.Internal
{
    /// <summary>
    /// 为管理SMTP发送邮件机制提供接口的类。
    /// 请注意，此类已移至单独的DLL项目。
    /// </summary>
    public sealed class SMTPTransport : IDisposable
    {
        /// <summary>
        /// Content-Disposition values for attachment parts: "attachment" marks a part as a separate
        /// file, and "inline" marks it for display inside the HTML body.
        /// </summary>
        private readonly string contentDispositionAttach = "attachment";
        private readonly string contentDispositionInline = "inline";

        /// <summary>
        /// SMTP客户端管理器
        /// </summary>
        private SMTPClientManager smtpClientManager;

        /// <summary>
        /// 构造函数
        /// </summary>
        public SMTPTransport()
        {
            // This constructor leaves the manager unconnected; Connect must be called before any
            // send.
            smtpClientManager = new SMTPClientManager();
        }
        /// <summary>
        /// 构造函数(连接到SMTP服务器)
        /// </summary>
        /// <param name="objSMTPConnectionSetting">SMTP连接设置 -如果为空引发异常</param>
        public SMTPTransport(SMTPConnectionSetting objSMTPConnectionSetting)
        {
            smtpClientManager = new SMTPClientManager();
            // Connection errors propagate out of the constructor, so no instance is returned when
            // the server cannot be reached or the login fails.
            Connect(objSMTPConnectionSetting);
        }

        /// <summary>
        /// 连接到SMTP服务器
        /// </summary>
        /// <param name="objSMTPConnectionSetting">SMTP连接设置 -如果为空引发异常</param>
        public void Connect(SMTPConnectionSetting objSMTPConnectionSetting)
        {
            if (objSMTPConnectionSetting == null)
            {
                throw new PrintAdminArgumentException();
            }
            // Close runs after the null check, so an existing session ends before the new settings
            // are applied; each manager connect method also closes on its own.
            Close();
            // An AuthMethod outside the three handled values matches no case and leaves the
            // transport closed without any exception.
            switch (objSMTPConnectionSetting.AuthMethod)
            {
                case AuthMethodType.None:
                    smtpClientManager.ConnectNoneAuth(objSMTPConnectionSetting.CryptMethod,
                                                      objSMTPConnectionSetting.SMTPServerAddress,
                                                      objSMTPConnectionSetting.SMTPServerPort);
                    break;
                case AuthMethodType.SMTP_Authentication:
                    // SmtpLoginPassword is the decrypting property of the setting, so the manager
                    // receives the plain password, not the stored ciphertext.
                    smtpClientManager.ConnectSMTPAuth(objSMTPConnectionSetting.CryptMethod,
                                                      objSMTPConnectionSetting.SMTPServerAddress,
                                                      objSMTPConnectionSetting.SMTPServerPort,
                                                      objSMTPConnectionSetting.SMTPLoginId,
                                                      objSMTPConnectionSetting.SmtpLoginPassword);
                    break;
                case AuthMethodType.POPbeforeSMTP:
                    // Needs both the POP and the SMTP values; the POP password likewise comes
                    // through the decrypting PopLoginPassword.
                    smtpClientManager.ConnectPopBeforeSMTP(objSMTPConnectionSetting.CryptMethod,
                                                           objSMTPConnectionSetting.POPServerAddress,
                                                           objSMTPConnectionSetting.POPServerPort,
                                                           objSMTPConnectionSetting.POPLoginId,
                                                           objSMTPConnectionSetting.PopLoginPassword,
                                                           objSMTPConnectionSetting.SMTPServerAddress,
                                                           objSMTPConnectionSetting.SMTPServerPort);
                    break;
            }
        }
        /// <summary>
        /// 关闭连接
        /// </summary>
        public void Close()
        {
            // If disconnecting fails, the manager disposes its client and throws
            // SMTPConnectionFailedException.
            smtpClientManager.CloseConnect();
        }

        /// <summary>
        /// 发送文本消息
        /// </summary>
        /// <param name="objMailContents">邮件的文档</param>
        public void SendTextMessage(MailContents objMailContents)
        {
            // The message is built first and sent only after the try block, so send failures
            // arrive from SendMessage as MailSendFailedException and are not wrapped here.
            MimeMessage objMimeMessage = new MimeMessage();
            try
            {
                // 设置发件人地址
                MailboxAddress from = new MailboxAddress(objMailContents.StrFrom, objMailContents.StrFrom);
                // The sender string serves both as the display name and as the address.
                objMimeMessage.From.Add(from);
                // 设置收件人地址
                foreach (string to in objMailContents.StrToList)
                {
                    // A null StrToList throws here, and the general catch reports it as
                    // PrintAdminArgumentException; an empty array yields a message with no To
                    // recipients.
                    objMimeMessage.To.Add(new MailboxAddress(to, to));
                }
                // 设置邮件主题
                objMimeMessage.Subject = objMailContents.StrSubject;
                // 设置邮件正文
                BodyBuilder objBodyBuilder = new BodyBuilder();
                //添加文本
                objBodyBuilder.TextBody = objMailContents.StrBody;
                // A null attachment list gives a message with only a body.
                if (objMailContents.ObjAttachmentContentsList != null)
                {
                    //选择文件
                    foreach (MailAttachmentDto objFile in objMailContents.ObjAttachmentContentsList)
                    {
                        // Each file is checked before its part is added, so the first missing file
                        // aborts the whole message.
                        if (!File.Exists(objFile.StrFilePath))
                        {
                            throw new Model.Exception.FileNotFoundException(string.Format(Resources.Resources.r_lSendMailFileNotFnd, objFile.StrFilePath), null);
                        }
                        // Adding through LinkedResources returns a MimeEntity; its disposition is
                        // then set to attachment and it is also put into Attachments, so the part
                        // sits in both collections.
                        MimeEntity attachment = objBodyBuilder.LinkedResources.Add(objFile.StrFilePath);
                        attachment.ContentDisposition.Disposition = contentDispositionAttach;
                        //添加文件
                        objBodyBuilder.Attachments.Add(attachment);
                    }
                }
                // 设置邮件正文(指设置MailBody - MailBodyText - MailBodyFile - If exists，帮助设定。
                objMimeMessage.Body = objBodyBuilder.ToMessageBody();
            }
            catch (Model.Exception.FileNotFoundException)
            {
                Close();
                // The module's FileNotFoundException is rethrown unchanged after closing; any
                // other failure is wrapped as an argument error.
                throw;
            }
            catch (Exception objException)
            {
                Close();
                throw new PrintAdminArgumentException(string.Format(Resources.Resources.r_lSendMailInvalidMailInfo, objMailContents.StrToList, objMailContents.StrSubject), objException);
            }
            smtpClientManager.SendMessage(objMimeMessage);
        }
        /// <summary>
        /// 发送HTML文本的消息
        /// </summary>
        /// <param name="objMailContents">邮件的文档</param>
        public void SendHtmlMessage(MailContents objMailContents)
        {
            MimeMessage objMimeMessage = new MimeMessage();
            try
            {
                // 设置发件人地址
                MailboxAddress from = new MailboxAddress(objMailContents.StrFrom, objMailContents.StrFrom);
                objMimeMessage.From.Add(from);
                // 设置收件人地址
                foreach (string to in objMailContents.StrToList)
                {
                    objMimeMessage.To.Add(new MailboxAddress(to, to));
                }
                // 设置邮件主题
                objMimeMessage.Subject = objMailContents.StrSubject;
                // 设置邮件正文
                BodyBuilder objBodyBuilder = new BodyBuilder();
                //添加文本
                objBodyBuilder.HtmlBody = objMailContents.StrBody;
                if (objMailContents.ObjAttachmentContentsList != null)
                {
                    //选择文件
                    foreach (MailAttachmentDto objFile in objMailContents.ObjAttachmentContentsList)
                    {
                        if (!File.Exists(objFile.StrFilePath))
                        {
                            throw new Model.Exception.FileNotFoundException(string.Format(Resources.Resources.r_lSendMailFileNotFnd, objFile.StrFilePath), null);
                        }
                        //如果没有ContentId，作为普通附件添加。
                        if (objFile.StrContentId == null || string.Empty.Equals(objFile.StrContentId))
                        {
                            //添加文件
                            objBodyBuilder.Attachments.Add(objFile.StrFilePath);
                        }
                        else
                        {
                            // A non-empty StrContentId makes the file a linked resource that the
                            // HTML body can reference with a cid: URL; for example, StrContentId
                            // "logo" matches an img src of "cid:logo". A null or empty id adds the
                            // file as an ordinary attachment instead.
                            MimeEntity attachment = objBodyBuilder.LinkedResources.Add(objFile.StrFilePath);
                            // The part gets this Content-ID and an inline disposition and is also
                            // placed in Attachments, so it sits in both collections.
                            attachment.ContentId = objFile.StrContentId;

                            // http://stackoverflow.com/questions/8910282/linkedresources-from-mail-message/8935049#8935049
                            // http://jira.mimekit.org/browse/MIMEKIT-119
                            attachment.ContentDisposition.Disposition = contentDispositionInline;
                            //添加文件
                            objBodyBuilder.Attachments.Add(attachment);
                        }
                    }
                }
                // 设置邮件正文(指设置MailBody - MailBodyText - MailBodyFile - If exists，帮助设定。
                objMimeMessage.Body = objBodyBuilder.ToMessageBody();
            }
            catch (Model.Exception.FileNotFoundException)
            {
                // Same error handling as in SendTextMessage: close first, then either rethrow the
                // file error or wrap everything else.
                Close();
                throw;
            }
            catch (Exception objException)
            {
                Close();
                throw new PrintAdminArgumentException(string.Format(Resources.Resources.r_lSendMailInvalidMailInfo, objMailContents.StrToList, objMailContents.StrSubject), objException);
            }
            smtpClientManager.SendMessage(objMimeMessage);
        }
        /// <summary>
        /// 实现附属接口方法
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Disposes the manager and, through it, the SmtpClient; because of the null check,
                // a repeated Dispose does nothing.
                if (smtpClientManager != null)
                {
                    smtpClientManager.Dispose();
                }
            }
            finally
            {
                // Cleared even if the manager's Dispose throws; the transport cannot be reused
                // afterwards.
                smtpClientManager = null;
            }
        }
    }
}
