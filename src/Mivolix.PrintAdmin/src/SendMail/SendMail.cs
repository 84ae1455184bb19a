/*
 * Sends, queues and configures outgoing mail. The direct send methods validate their arguments,
 * read the first stored SMTP/POP connection setting from the database, build a MailContents and
 * pass it to a new SMTPTransport. SendTestMail does the same with a setting supplied by the caller
 * instead of the stored one. PoolTextMail only hands a MailContents to Serialize, and ReleaseMail
 * starts a separate executable without waiting for it. SetSMTPConnectionSetting inserts or
 * overwrites the stored setting inside a transaction and records the change in the configuration
 * log exposed through LogEntry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Transactions;

using Mivolix.PrintAdmin.Common.Config;
using Mivolix.PrintAdmin.Common.Logger;
using Mivolix.PrintAdmin.Common.Logger.Enum;
using Mivolix.PrintAdmin.Common.Exception;

using Mivolix.PrintAdmin.SendMail.Internal;
using Mivolix.PrintAdmin.SendMail.Internal.Entity;

using MsgResource = Mivolix.PrintAdmin.Resources.Resources;

using System.Data.Entity;
using Mivolix.PrintAdmin.SendMail.Model;


namespace Mivolix.PrintAdmin.SendMail
{
    /// <summary>
    /// Each call opens its own DbContext and transport, so the only state kept across calls is the
    /// configuration log and the fixed executable path.
    /// </summary>
    public class SendMail : IConfigurationLoggable
    {
        #region Private Field

        /// <summary>
        /// メール送信バッチのパス
        /// </summary>
        private readonly string releaseMailJobExePath = FileSection.Instance.InstallDirectory + "Services" + System.IO.Path.DirectorySeparatorChar + "ReleaseMail.exe";

        /// <summary>
        /// 構成ログ
        /// </summary>
        private readonly ConfigurationLogContainer logs = new ConfigurationLogContainer();

        #endregion

        #region Public Property

        /// <summary>
        /// 構成ログを取得します。
        /// </summary>
        public IList<ConfigurationLogEntry> LogEntry
        {
            // Entries build up across calls on this instance, and only SetSMTPConnectionSetting
            // adds them: INSERT for a first setting, or DELETE then UPDATE when a setting is
            // replaced.
            get { return logs.LogEntry; }
        }

        #endregion

        #region Public Method
        
        /// <summary>
        /// テキスト形式のメール送信
        /// </summary>
        /// <param name="strToList">宛先(TO)</param>
        /// <param name="strSubject">件名</param>
        /// <param name="strBody">本文</param>
        /// <param name="objMailAttachmentList">添付ファイルパスリスト</param>
        public void SendTextMail(string[] strToList, string strSubject, string strBody, MailAttachmentDto[] objMailAttachmentList)
        {
            DebugLog.Write()(strToList);
            DebugLog.Write()(strSubject, strBody);
            DebugLog.Write()(objMailAttachmentList);
            
            // Blank entries are dropped from strToList through ref, so {"a@b", " ", null} becomes
            // {"a@b"}. When nothing remains, as with {"", " "}, PrintAdminExistException is thrown
            // and the mail is skipped without error. A null or empty array, or a blank subject,
            // body or attachment path, raises PrintAdminArgumentException, which is not caught
            // here.
            try
            {
                this.ValidateSendMailParameter(ref strToList, strSubject, strBody, objMailAttachmentList);
            }
            catch (PrintAdminExistException)
            {
                DebugLog.Write()();
                return;
            }

            SMTPConnectionSetting objSMTPConnectionSetting = null;
            // Validation runs before this read, so bad arguments fail before the database is
            // touched. An empty settings table throws PrintAdminNoDataException out of this
            // method, and the sender address always comes from the stored setting.
            objSMTPConnectionSetting = this.GetSMTPConnectionSetting();

            MailContents objMailContents = new MailContents();
            objMailContents.StrFrom = objSMTPConnectionSetting.SenderMailAddress;
            objMailContents.StrToList = strToList;
            objMailContents.StrSubject = strSubject;
            objMailContents.StrBody = strBody;

            // Attachments are assigned only when at least one is given, so a null or empty array
            // leaves the MailContents default in place.
            if (null != objMailAttachmentList && 0 < objMailAttachmentList.Length)
            {
                objMailContents.ObjAttachmentContentsList = objMailAttachmentList;
            }
            
            // A new transport is built from the stored setting for each mail and disposed right
            // after the send.
            SMTPTransport objSMTPTransport = new SMTPTransport(objSMTPConnectionSetting);
            objSMTPTransport.SendTextMessage(objMailContents);
            objSMTPTransport.Dispose();

            DebugLog.Write()();
        }

        /// <summary>
        /// Html形式のメール送信します
        /// </summary>
        /// <param name="strToList">メール送信先メールアドレスリスト</param>
        /// <param name="strSubject">件名</param>
        /// <param name="strBody">本文</param>
        /// <param name="objMailAttachmentList">添付ファイルパスリスト</param>
        public void SendHtmlMail(string[] strToList, string strSubject, string strBody, MailAttachmentDto[] objMailAttachmentList)
        {
            DebugLog.Write()(strToList);
            DebugLog.Write()(strSubject, strBody);
            DebugLog.Write()(objMailAttachmentList);
            
            // Validation and the silent skip for an all-blank recipient list work as in
            // SendTextMail; only the transport call at the end differs.
            try
            {
                this.ValidateSendMailParameter(ref strToList, strSubject, strBody, objMailAttachmentList);
            }
            catch (PrintAdminExistException)
            {
                DebugLog.Write()();
                return;
            }

            SMTPConnectionSetting objSMTPConnectionSetting = null;
            objSMTPConnectionSetting = this.GetSMTPConnectionSetting();

            MailContents objMailContents = new MailContents();
            objMailContents.StrFrom = objSMTPConnectionSetting.SenderMailAddress;
            objMailContents.StrToList = strToList;
            objMailContents.StrSubject = strSubject;
            objMailContents.StrBody = strBody;

            if (null != objMailAttachmentList && 0 < objMailAttachmentList.Length)
            {
                objMailContents.ObjAttachmentContentsList = objMailAttachmentList;
            }
            
            SMTPTransport objSMTPTransport = new SMTPTransport(objSMTPConnectionSetting);
            objSMTPTransport.SendHtmlMessage(objMailContents);
            objSMTPTransport.Dispose();

            DebugLog.Write()();
        }

        /// <summary>
        /// メールサーバとの接続検査を行います
        /// </summary>
        /// <param name="objSMTPConnectionSetting">SMTP/POP接続設定</param>
        public void IsServerConnectionStatus(SMTPConnectionSetting objSMTPConnectionSetting)
        {
            DebugLog.Write()(objSMTPConnectionSetting);

            // Argument errors are thrown before any connection is attempted, so they reach the
            // caller as PrintAdminArgumentException rather than as transport errors.
            this.ValidateSmtpConnectionSettingParameter(objSMTPConnectionSetting);
            try
            {
                // The check consists only of constructing the transport with the caller's setting.
                // Returning normally means the constructor threw nothing, and any exception it
                // throws is rethrown unchanged.
                SMTPTransport objSMTPTransport = new SMTPTransport(objSMTPConnectionSetting);
            }
            catch
            {
                DebugLog.Write()();
                throw;  //Admin 側でそのまま捕まえない場合、WCF側に例外処理を記述
            }
            DebugLog.Write()();
        }

        /// <summary>
        /// SMTP/POP接続設定を登録・更新を行います。
        /// </summary>
        /// <param name="objSMTPConnectionSetting">SMTP/POP接続設定</param>
        public void SetSMTPConnectionSetting(SMTPConnectionSetting objSMTPConnectionSetting)
        {
            DebugLog.Write()(objSMTPConnectionSetting);
            // Validation sits outside the try, so argument errors are not wrapped into the
            // database-error exception below.
            this.ValidateSmtpConnectionSettingParameter(objSMTPConnectionSetting);

            try
            {
                // Required joins an ambient transaction if one exists. If Complete is not reached,
                // disposing the scope rolls the work back.
                using (TransactionScope objTransactionScope = new TransactionScope(TransactionScopeOption.Required))
                {
                    using (SMTPConnectionSettingDbContext objDb = SMTPConnectionSettingDbContext.CreateSMTPConnectionSettingDbContextInstance())
                    {
                        // Only the first row is read, so the table is handled as holding a single
                        // setting. Result blocks until the query finishes.
                        SMTPConnectionSetting objGetSmtpConnectionSetting = objDb.SMTPConnectionSetting.FirstOrDefaultAsync().Result;
                        if (objGetSmtpConnectionSetting == null)
                        {
                            // When no row exists yet, the caller's object itself is added and
                            // saved as the new setting.
                            objDb.SMTPConnectionSetting.Add(objSMTPConnectionSetting);
                            objDb.SaveChanges();
                            logs.Store(OperationType.INSERT, objSMTPConnectionSetting);
                            //Transaction の完了を通知します
                            objTransactionScope.Complete();

                        }
                        else
                        {
                            // The existing row is logged as DELETE before Update is applied to it,
                            // and the incoming values are then logged as UPDATE. The caller's
                            // object is not added to the context in this branch, so SaveChanges
                            // writes the tracked existing row.
                            logs.Store(OperationType.DELETE, objGetSmtpConnectionSetting);
                            objGetSmtpConnectionSetting.Update(objSMTPConnectionSetting);
                            logs.Store(OperationType.UPDATE, objSMTPConnectionSetting);
                            objDb.SaveChanges();
                            //Transaction の完了を通知します
                            objTransactionScope.Complete();
                        }
                    }
                }
                DebugLog.Write()();
            }
            catch (Exception ex)
            {
                DebugLog.Write()(ex);
                // Any failure inside the try, including commit errors raised when the scope is
                // disposed, is wrapped in PrintAdminException with the database-error message.
                throw new PrintAdminException(string.Format(MsgResource.r_lSendMailDBError, SMTPConnectionSettingDbContext.DBNameSMTPConnectionSetting), ex);
            }
        }

        /// <summary>
        /// SMTP/POP接続設定を取得します。
        /// </summary>
        /// <returns>SMTP/POP接続設定</returns>
        public SMTPConnectionSetting GetSMTPConnectionSetting()
        {
            DebugLog.Write()();

            try
            {
                using (SMTPConnectionSettingDbContext objDb = SMTPConnectionSettingDbContext.CreateSMTPConnectionSettingDbContextInstance())
                {
                    // The first row is returned. An empty table becomes PrintAdminNoDataException,
                    // which the first catch rethrows unwrapped, while every other error is wrapped
                    // using the same message text.
                    SMTPConnectionSetting objSmtpConnectionSetting = objDb.SMTPConnectionSetting.FirstOrDefaultAsync().Result;
                    if (objSmtpConnectionSetting == null)
                    {
                        throw new PrintAdminNoDataException(string.Format(MsgResource.r_lSendMailFailGetData, SMTPConnectionSettingDbContext.DBNameSMTPConnectionSetting));
                    }
                    DebugLog.Write()(objSmtpConnectionSetting);
                    return objSmtpConnectionSetting;
                }
            }
            catch (PrintAdminNoDataException)
            {
                DebugLog.Write()();
                throw;  //Admin 側でそのまま捕まえない場合、WCF側に例外処理を記述
            }
            catch (Exception ex)
            {
                DebugLog.Write()(ex);
                throw new PrintAdminException(string.Format(MsgResource.r_lSendMailFailGetData, SMTPConnectionSettingDbContext.DBNameSMTPConnectionSetting), ex);
            }
        }

        /// <summary>
        /// SMTP接続を使用してTestMailを送信します
        /// </summary>
        /// <param name="objSMTPConnectionSetting">SMTP/POP接続設定</param>
        public void SendTestMail(SMTPConnectionSetting objSMTPConnectionSetting)
        {
            DebugLog.Write()(objSMTPConnectionSetting);
            
            // The caller's setting, not the stored one, is used throughout, so a setting can be
            // tried before SetSMTPConnectionSetting saves it.
            this.ValidateSmtpConnectionSettingParameter(objSMTPConnectionSetting);

            // TestSendAddress is required only here, because
            // ValidateSmtpConnectionSettingParameter does not check it.
            if (string.IsNullOrWhiteSpace(objSMTPConnectionSetting.TestSendAddress))
            {
                throw new PrintAdminArgumentException();
            }

            MailContents objMailContents = new MailContents();
            objMailContents.StrFrom = objSMTPConnectionSetting.SenderMailAddress;
            objMailContents.StrToList = new string[] { objSMTPConnectionSetting.TestSendAddress };
            // Subject and body are built from resource format strings with the product name
            // inserted.
            objMailContents.StrSubject = string.Format(MsgResource.r_TestSubj, MsgResource.r_ProductName);
            objMailContents.StrBody = string.Format(MsgResource.r_mTestMail, MsgResource.r_ProductName);

            SMTPTransport objSMTPTransport = new SMTPTransport(objSMTPConnectionSetting);
            objSMTPTransport.SendTextMessage(objMailContents);
            objSMTPTransport.Dispose();
            DebugLog.Write()();
        }

        /// <summary>
        /// テキスト形式のメール出力
        /// </summary>
        /// <param name="strTo">宛先(TO)</param>
        /// <param name="strSubject">件名</param>
        /// <param name="strBody">本文</param>
        /// <param name="strUserId">ユーザID</param>
        /// <param name="isNotice">通知メール区分</param>
        public void PoolTextMail(string strTo, string strSubject, string strBody, string strUserId, bool isNotice)
        {
            DebugLog.Write()(strTo, strSubject, strBody, strUserId);

            // A blank recipient returns without error, unlike SendTextMail, where a null or empty
            // list throws. A blank subject or body still throws.
            if (string.IsNullOrWhiteSpace(strTo))
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(strSubject))
            {
                throw new PrintAdminArgumentException();
            }
            if (string.IsNullOrWhiteSpace(strBody))
            {
                throw new PrintAdminArgumentException();
            }

            SMTPConnectionSetting objSMTPConnectionSetting = null;
            // When no setting is stored, this read throws PrintAdminNoDataException before
            // anything is serialized. Only the sender address is taken from the setting.
            objSMTPConnectionSetting = this.GetSMTPConnectionSetting();

            MailContents objMailContents = new MailContents();
            objMailContents.StrFrom = objSMTPConnectionSetting.SenderMailAddress;
            objMailContents.StrToList = new string[] { strTo };
            objMailContents.StrSubject = strSubject;
            objMailContents.StrBody = strBody;
            objMailContents.StrUserId = strUserId;
            objMailContents.IsNotice = isNotice;  //通知メール
            // No transport is created here. The MailContents, including user id and notice flag,
            // is handed to Serialize, and the executable is started separately by ReleaseMail.
            objMailContents.Serialize();
            DebugLog.Write()();
        }

        /// <summary>
        /// メールプールファイルを評価し、送信可能メールがあれば送信(Exeを起動する)
        /// </summary>
        public void ReleaseMail()
        {
            DebugLog.Write()();
            try
            {
                // The executable path is InstallDirectory followed directly by "Services", so
                // InstallDirectory must end with a separator. For example, "D:\App\" gives
                // "D:\App\Services\ReleaseMail.exe".
                Process objProcess = new Process();
                objProcess.StartInfo.FileName = this.releaseMailJobExePath;
                // Start returns false when no new process is started, and that case becomes
                // PrintAdminException. The method returns without waiting for the process to exit.
                bool isResult = objProcess.Start();
                if (!isResult)
                {
                    throw new PrintAdminException();
                }
                DebugLog.Write()();
                return;
            }
            catch (PrintAdminException)
            {
                // The PrintAdminException thrown above is rethrown unchanged.
                DebugLog.Write()();
                throw;  //Admin 側でそのまま捕まえない場合、WCF側に例外処理を記述
            }
            catch (Exception ex)
            {
                DebugLog.Write()(ex);
                // Other failures, such as Start not finding the executable, are wrapped with a
                // message naming the path.
                throw new PrintAdminException(string.Format(MsgResource.r_lSendMailExeRunFail, this.releaseMailJobExePath), ex);
            }
        }
        #endregion

        #region Validate

        /// <summary>
        /// 引数チェック
        /// </summary>
        /// <param name="objSMTPConnectionSetting">SMTP/POP接続設定</param>
        public void ValidateSmtpConnectionSettingParameter(SMTPConnectionSetting objSMTPConnectionSetting)
        {
            //NULLチェック
            if (null == objSMTPConnectionSetting)
            {
                throw new PrintAdminArgumentException();
            }
            //メール送信サーバチェック
            if (string.IsNullOrWhiteSpace(objSMTPConnectionSetting.SMTPServerAddress))
            {
                throw new PrintAdminArgumentException();
            }
            //メール送信ポートチェック
            if (0 > objSMTPConnectionSetting.SMTPServerPort)
            {
                // Only negative ports are rejected, so a port of 0 passes this check.
                throw new PrintAdminArgumentException();
            }

            // None, and any value outside the enum, skip credential checks. Each other method
            // requires its own fields; for example, POPbeforeSMTP with a blank POP password fails
            // even when the SMTP login fields are filled.
            switch (objSMTPConnectionSetting.AuthMethod)
            {
                //認証方式SMTP-AUTH の設定必須項目チェック
                case AuthMethodType.SMTP_Authentication:
                    if (string.IsNullOrWhiteSpace(objSMTPConnectionSetting.SMTPLoginId)
                        || string.IsNullOrWhiteSpace(objSMTPConnectionSetting.SmtpLoginPassword))
                    {
                        throw new PrintAdminArgumentException();
                    }
                    break;

                //認証方式POP BEFORE SMTPの設定必須項目チェック
                case AuthMethodType.POPbeforeSMTP:
                    if (string.IsNullOrWhiteSpace(objSMTPConnectionSetting.POPServerAddress))
                    {
                        throw new PrintAdminArgumentException();
                    }
                    if (0 > objSMTPConnectionSetting.POPServerPort)
                    {
                        // As with the SMTP port, only negative POP ports fail.
                        throw new PrintAdminArgumentException();
                    }
                    if (string.IsNullOrWhiteSpace(objSMTPConnectionSetting.POPLoginId)
                        || string.IsNullOrWhiteSpace(objSMTPConnectionSetting.PopLoginPassword))
                    {
                        throw new PrintAdminArgumentException();
                    }
                    break;
            }

            //全認証方式共通の設定必須項目チェック
            if (string.IsNullOrWhiteSpace(objSMTPConnectionSetting.SenderMailAddress))
            {
                // This check runs after the switch, so a blank sender address fails under every
                // auth method once the method-specific fields pass.
                throw new PrintAdminArgumentException();
            }
        }
        
        /// <summary>
        /// メール送信の引数チェック
        /// </summary>
        /// <param name="strToList">宛先(TO)</param>
        /// <param name="strSubject">件名</param>
        /// <param name="strBody">本文</param>
        /// <param name="objMailAttachmentList">添付ファイルパスリスト</param>
        private void ValidateSendMailParameter(ref string[] strToList, string strSubject, string strBody, MailAttachmentDto[] objMailAttachmentList)
        {
            #region 宛先(TO)
            if (null == strToList
                || 0 == strToList.Length)
            {
                // A null or empty list is an argument error. A list holding only blanks instead
                // throws PrintAdminExistException below, which the send methods treat as nothing
                // to send.
                throw new PrintAdminArgumentException();
            }

            //空白要素は除く
            List<string> newStrToList = new List<string>();
            foreach (string strTo in strToList)
            {
                if (!string.IsNullOrWhiteSpace(strTo))
                {
                    newStrToList.Add(strTo);
                }
            }
            // Reassigning through ref hands the filtered array back to the caller, which then
            // sends only to the non-blank addresses, in their original order.
            strToList = newStrToList.ToArray();

            //宛先(TO)なし
            if (null == strToList
                || 0 == strToList.Length)
            {
                throw new PrintAdminExistException();
            }
            #endregion

            #region 件名
            if (string.IsNullOrWhiteSpace(strSubject))
            {
                throw new PrintAdminArgumentException();
            }
            #endregion

            #region 本文
            if (string.IsNullOrWhiteSpace(strBody))
            {
                throw new PrintAdminArgumentException();
            }
            #endregion

            #region 添付ファイル
            // A null or empty attachment array is allowed, but every attachment given must have a
            // non-blank file path.
            if (null != objMailAttachmentList
                && 0 < objMailAttachmentList.Length)
            {
                foreach (MailAttachmentDto obj in objMailAttachmentList)
                {
                    if (string.IsNullOrWhiteSpace(obj.StrFilePath))
                    {
                        throw new PrintAdminArgumentException();
                    }
                }
            }
            #endregion
        }

        #endregion
    }
}
