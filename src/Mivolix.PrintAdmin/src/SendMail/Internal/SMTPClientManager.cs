/*
 * Wraps one MailKit SmtpClient for the lifetime of the manager and offers three ways to open it: a
 * plain connect, a connect plus SMTP login, or a POP3 login followed by an unauthenticated SMTP
 * connect. Each connect method validates its arguments, then closes any open session before
 * connecting. SendMessage works only while the client reports IsConnected. A failure in
 * connecting, authenticating, sending or disconnecting disposes the SmtpClient and nulls the field
 * before the module's own exception is thrown, so after such a failure the instance holds no
 * client and a new manager is needed.
 */
using System;
using MailKit.Security;
using Mivolix.PrintAdmin.Common.Exception;
using Mivolix.PrintAdmin.Resources;
using Mivolix.PrintAdmin.SendMail.Model;
using Mivolix.PrintAdmin.SendMail.Model.Exception;
using MimeKit;
using MailKit.Net.Smtp;
using MailKit.Net.Pop3;

namespace Mivolix.PrintAdmin.SendMail.Internal
{
    /// <summary>
    /// 对SMTPClient进行管理的Manager类。
    /// 请注意，此类有转移到专用的DLL项目。
    /// </summary>
    public sealed class SMTPClientManager : IDisposable
    {
        /// <summary>
        /// SMTP客户端
        /// </summary>
        private SmtpClient smtpClient;

        /// <summary>
        /// 构造函数
        /// </summary>
        public SMTPClientManager()
        {
            // The client is created only here; afterwards it is only disposed and nulled, never
            // replaced by this class.
            smtpClient = new SmtpClient();
        }

        /// <summary>
        /// 连接(无要求验证情况)
        /// </summary>
        /// <param name="cryptMethod">加密方式 - 如果使用与Invalid的异常</param>
        /// <param name="smtpServerAddress">ＳＭＴＰ服务器地址 - 无效的异常,如果为空或首尾空白</param>
        /// <param name="smtpServerPort">ＳＭＴＰ服务器端口 - 负异常的，如果无效的话</param>
        public void ConnectNoneAuth(CryptMethodType cryptMethod, string smtpServerAddress, int smtpServerPort)
        {
            // Validation runs before CloseConnect, so bad arguments leave an existing connection
            // open.
            if (string.IsNullOrWhiteSpace(smtpServerAddress))
            {
                throw new PrintAdminArgumentException();
            }
            // Only negative ports are rejected; 0 and values above 65535 pass this check and are
            // left to Connect.
            if (smtpServerPort < 0)
            {
                throw new PrintAdminArgumentException();
            }
            // 关闭连接，如果
            CloseConnect();
            try
            {
                // Each CryptMethodType maps to one SecureSocketOptions value: None is plain text,
                // SSL_TLS is TLS from the first byte, and StartTLS is a plain connect upgraded
                // with STARTTLS. A value outside these three matches no case, so nothing connects
                // and nothing is thrown; a later SendMessage then fails on IsConnected.
                switch (cryptMethod)
                {
                    case CryptMethodType.None:
                        smtpClient.Connect(smtpServerAddress,
                                           smtpServerPort,
                                           SecureSocketOptions.None);
                        break;
                    case CryptMethodType.SSL_TLS:
                        smtpClient.Connect(smtpServerAddress,
                                           smtpServerPort,
                                           SecureSocketOptions.SslOnConnect);
                        break;
                    case CryptMethodType.StartTLS:
                        smtpClient.Connect(smtpServerAddress,
                                           smtpServerPort,
                                           SecureSocketOptions.StartTls);
                        break;
                }

            }
            catch (Exception objException)
            {
                //处置连接。
                Dispose();
                // The message carries the server address and port; the original error is kept as
                // the inner exception.
                throw new SMTPConnectionFailedException(string.Format(Resources.Resources.r_lSendMailFailSvrConn, smtpServerAddress, smtpServerPort), objException);
            }
        }
        /// <summary>
        /// 连接(SMTP鉴权)
        /// </summary>
        /// <param name="cryptMethod">加密方式 - 如果使用与Invalid的异常</param>
        /// <param name="smtpServerAddress">ＳＭＴＰ服务器地址 - 无效的异常,如果为空或首尾空白</param>
        /// <param name="smtpServerPort">ＳＭＴＰ服务器端口 - 负异常的，如果无效的话</param>
        /// <param name="smtpLoginId">ＳＭＴＰ登录Id - 它为空或外卖的空白</param>
        /// <param name="smtpLoginPassword">ＳＭＴＰ登录密码 - 它为空或空格</param>
        public void ConnectSMTPAuth(CryptMethodType cryptMethod, string smtpServerAddress, int smtpServerPort, string smtpLoginId, string smtpLoginPassword)
        {
            // All four arguments are checked before anything touches the current connection.
            if (string.IsNullOrWhiteSpace(smtpServerAddress))
            {
                throw new PrintAdminArgumentException();
            }
            if (smtpServerPort < 0)
            {
                throw new PrintAdminArgumentException();
            }
            if (string.IsNullOrWhiteSpace(smtpLoginId))
            {
                throw new PrintAdminArgumentException();
            }
            if (string.IsNullOrWhiteSpace(smtpLoginPassword))
            {
                throw new PrintAdminArgumentException();
            }
            // 关闭连接，如果
            CloseConnect();
            try
            {
                // Same mapping as in ConnectNoneAuth. The switch is repeated rather than shared,
                // so a change to it must be made here, in ConnectNoneAuth and in ConnectPopAuth.
                switch (cryptMethod)
                {
                    case CryptMethodType.None:
                        //无
                        smtpClient.Connect(smtpServerAddress,
                                           smtpServerPort,
                                           SecureSocketOptions.None);
                        break;
                    case CryptMethodType.SSL_TLS:
                        //SSL_TLS
                        smtpClient.Connect(smtpServerAddress,
                                           smtpServerPort,
                                           SecureSocketOptions.SslOnConnect);
                        break;
                    case CryptMethodType.StartTLS:
                        //STARTLS
                        smtpClient.Connect(smtpServerAddress,
                                           smtpServerPort,
                                           SecureSocketOptions.StartTls);
                        break;
                }

            }
            catch (Exception objException)
            {
                //处置连接。
                Dispose();
                throw new SMTPConnectionFailedException(string.Format(Resources.Resources.r_lSendMailFailSvrConn, smtpServerAddress, smtpServerPort), objException);
            }
            // Connecting and logging in are caught separately, but both report
            // SMTPConnectionFailedException with the same message, so only the inner exception
            // tells them apart.
            try
            {
                // XOAUTH2是一种基于OAuth的鉴权方式，无法使用，预先削除。
                smtpClient.AuthenticationMechanisms.Remove("XOAUTH2");
                // The mechanism list is filled from the server's reply during Connect, which is
                // why XOAUTH2 is removed after connecting and before Authenticate.
                smtpClient.Authenticate(smtpLoginId, smtpLoginPassword);
            }
            catch (Exception objException)
            {
                //处置连接。
                Dispose();
                throw new SMTPConnectionFailedException(string.Format(Resources.Resources.r_lSendMailFailSvrConn, smtpServerAddress, smtpServerPort), objException);
            }
        }
        /// <summary>
        /// 在连接(POP Before SMTP鉴权)
        /// </summary>
        /// <param name="cryptMethod">加密方式 - 如果使用与Invalid的异常</param>
        /// <param name="popServerAddress">POP服务器地址 - 无效的异常,如果为空或首尾空白</param>
        /// <param name="popServerPort">POP服务器端口 - 负异常的，如果无效的话</param>
        /// <param name="popLoginId">POP登录Id - 它为空或外卖的空白</param>
        /// <param name="popLoginPassword">POP登录密码 - 它为空或空格</param>
        /// <param name="smtpServerAddress">ＳＭＴＰ服务器地址 - 无效的异常,如果为空或首尾空白</param>
        /// <param name="smtpServerPort">ＳＭＴＰ服务器端口 - 负异常的，如果无效的话</param>
        public void ConnectPopBeforeSMTP(CryptMethodType cryptMethod, string popServerAddress, int popServerPort, string popLoginId, string popLoginPassword, string smtpServerAddress, int smtpServerPort)
        {
            // 关闭连接，如果
            CloseConnect();

            // ConnectPopAuth opens the POP session, logs in and closes it before the SMTP connect
            // starts, and the same cryptMethod applies to both servers. POP arguments are
            // validated there and SMTP ones in ConnectNoneAuth, so a blank SMTP address is caught
            // only after the POP login has already happened.
            ConnectPopAuth(cryptMethod, popServerAddress, popServerPort, popLoginId, popLoginPassword);
            ConnectNoneAuth(cryptMethod, smtpServerAddress, smtpServerPort);
        }
        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="message">MIME消息 - 当抛出异常为Null</param>
        public void SendMessage(MimeMessage message)
        {
            // A null message is rejected before the connection state is checked.
            if (message == null)
            {
                throw new PrintAdminArgumentException();
            }
            // Sending is attempted only on an open connection. Otherwise a MailSendFailedException
            // with a null inner exception is thrown, and the client is not disposed.
            if (smtpClient.IsConnected)
            {
                try
                {
                    //发送邮件
                    smtpClient.Send(message);
                }
                catch (Exception objException)
                {
                    //处置连接。
                    Dispose();
                    // A send failure also disposes the client, so the caller must build a new
                    // manager before retrying.
                    throw new MailSendFailedException(string.Format(Resources.Resources.r_lSendMailFailSendMail, message.To, message.Subject), objException);
                }
            }
            else
            {
                throw new MailSendFailedException(string.Format(Resources.Resources.r_lSendMailFailSendMail, message.To, message.Subject), null);
            }
        }
        /// <summary>
        /// 关闭连接
        /// </summary>
        public void CloseConnect()
        {
            try
            {
                // Disconnect(true) sends QUIT before closing; with no open connection this method
                // does nothing.
                if (smtpClient.IsConnected)
                {
                    smtpClient.Disconnect(true);
                }
            }
            catch (Exception objException)
            {
                //处置连接。
                Dispose();
                // No server details are known here, so the address and port in the message are
                // empty strings.
                throw new SMTPConnectionFailedException(string.Format(Resources.Resources.r_lSendMailFailSvrConn, string.Empty, string.Empty), objException);
            }
        }

        /// <summary>
        /// 实现附属接口方法
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Because of the null check, a second Dispose, or one after a failure path has
                // already disposed the client, does nothing.
                if (smtpClient != null)
                {
                    smtpClient.Dispose();
                }
            }
            finally
            {
                // Set in finally so the field is cleared even when the client's own Dispose
                // throws.
                smtpClient = null;
            }
        }

        /// <summary>
        /// 连接(POP之前鉴权)
        /// </summary>
        /// <param name="cryptMethod">加密方式 - 如果使用与Invalid的异常</param>
        /// <param name="popServerAddress">POP服务器地址 - 无效的异常,如果为空或首尾空白</param>
        /// <param name="popServerPort">POP服务器端口 - 负异常的，如果无效的话</param>
        /// <param name="popLoginId">POP登录Id - 它为空或外卖的空白</param>
        /// <param name="popLoginPassword">POP登录密码 - 它为空或空格</param>
        /// <remarks>登录POP服务器后断开连接</remarks>
        private void ConnectPopAuth(CryptMethodType cryptMethod, string popServerAddress, int popServerPort, string popLoginId, string popLoginPassword)
        {
            // Same argument rules as in ConnectSMTPAuth, applied to the POP server values.
            if (string.IsNullOrWhiteSpace(popServerAddress))
            {
                throw new PrintAdminArgumentException();
            }
            if (popServerPort < 0)
            {
                throw new PrintAdminArgumentException();
            }
            if (string.IsNullOrWhiteSpace(popLoginId))
            {
                throw new PrintAdminArgumentException();
            }
            if (string.IsNullOrWhiteSpace(popLoginPassword))
            {
                throw new PrintAdminArgumentException();
            }

            // A separate Pop3Client is used only for the login step and is disconnected once
            // authentication succeeds.
            Pop3Client objPopClient = new Pop3Client();
            try
            {
                // Same CryptMethodType mapping as for SMTP. An unknown value leaves the POP client
                // unconnected, so Authenticate below fails and is reported as a POP failure.
                switch (cryptMethod)
                {
                    case CryptMethodType.None:
                        //无
                        objPopClient.Connect(popServerAddress,
                                             popServerPort,
                                             SecureSocketOptions.None);
                        break;
                    case CryptMethodType.SSL_TLS:
                        //SSL_TLS
                        objPopClient.Connect(popServerAddress,
                                             popServerPort,
                                             SecureSocketOptions.SslOnConnect);
                        break;
                    case CryptMethodType.StartTLS:
                        //STARTLS
                        objPopClient.Connect(popServerAddress,
                                             popServerPort,
                                             SecureSocketOptions.StartTls);
                        break;
                }

            }
            catch (Exception objException)
            {
                //处置连接。
                Dispose();
                // POP failures raise POPConnectionFailedException, so callers can tell them from
                // SMTP failures, but the message uses the same server-connection resource text.
                throw new POPConnectionFailedException(string.Format(Resources.Resources.r_lSendMailFailSvrConn, popServerAddress, popServerPort), objException);
            }
            try
            {
                // XOAUTH2是一种基于OAuth的鉴权方式，无法使用，预先削除。
                objPopClient.AuthenticationMechanisms.Remove("XOAUTH2");
                objPopClient.Authenticate(popLoginId, popLoginPassword);
            }
            catch (Exception objException)
            {
                //处置连接。
                Dispose();
                throw new POPConnectionFailedException(string.Format(Resources.Resources.r_lSendMailFailSvrConn, popServerAddress, popServerPort), objException);
            }
            //断开与POP服务器的连接
            objPopClient.Disconnect(true);
        }
    }
}
