/*
 * Maps one row of the SMTPConnectionSetting table: server addresses and ports, encryption and
 * authentication choices, SMTP and POP login data, and sender and test addresses. Each password is
 * stored only in encrypted form in a mapped property with a private setter. A paired NotMapped
 * property encrypts on set and decrypts on get with the class's key, so callers read and write
 * plain text. Update copies every value except Id from another instance and passes the encrypted
 * passwords across unchanged.
 */
using Mivolix.PrintAdmin.Common.Entity;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Mivolix.PrintAdmin.Common.Encrypt;
using Mivolix.PrintAdmin.Common.Logger;
using Mivolix.PrintAdmin.Common.Exception;
using Mivolix.PrintAdmin.SendMail.Model.Exception;

namespace Mivolix.PrintAdmin.SendMail.Model
{
    /// <summary>
    /// SMTP连接设置表实体类
    /// </summary>
    [Table("SMTPConnectionSetting")]
    public class SMTPConnectionSetting 
    {
        /// <summary>
        ///  加密键
        /// </summary>
        /// <remarks>(静态加密键 注意：重要)</remarks>
        private readonly string cryptKey = "CRYPT_KEY_PLACEHOLDER";

        /// <summary>
        /// 获取或设置SMTP连接设置表的ID
        /// </summary>
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// 取得或设置SMTP服务器的IP地址
        /// </summary>
        public string SMTPServerAddress { get; set; }

        /// <summary>
        /// 获取或设置SMTP服务器端口号
        /// </summary>
        public int SMTPServerPort { get; set; }

        /// <summary>
        /// 获取或设置加密方法
        /// </summary>
        public CryptMethodType CryptMethod { get; set; }

        /// <summary>
        /// 获取或设置鉴权方法
        /// </summary>
        public AuthMethodType AuthMethod { get; set; }

        /// <summary>
        /// 获取或设置SMTP登录ID
        /// </summary>
        public string SMTPLoginId { get; set; }

        /// <summary>
        /// 获取或设置SMTP登录密码
        /// </summary>
        [IgnoreLogging]
        public string SMTPLoginPassword { get; private set; }

        /// <summary>
        /// 获取SMTP登录密码（解密登录密码））
        /// </summary>
        [IgnoreLogging]
        [NotMapped]
        public string SmtpLoginPassword
        {
            get
            {
                // Decrypts the stored SMTPLoginPassword on every read; nothing is cached, and the
                // same key is used for encrypting and decrypting.
                return EncryptUtility.DecryptPassword(SMTPLoginPassword, cryptKey);
            }
            set
            {
                // Stores only the encrypted form, so the mapped column receives the ciphertext of
                // the value set here.
                SMTPLoginPassword = EncryptUtility.EncryptPassword(value, cryptKey);
            }
        }

        /// <summary>
        /// 获取或设置POP服务器域名
        /// </summary>
        public string POPServerAddress { get; set; }

        /// <summary>
        /// 获取或设置POP服务器端口号
        /// </summary>
        public int POPServerPort { get; set; }

        /// <summary>
        /// 获取或设置POP登录ID
        /// </summary>
        public string POPLoginId { get; set; }

        /// <summary>
        /// 获取或设置POP登录密码
        /// </summary>
        [IgnoreLogging]
        public string POPLoginPassword { get; private set; }

        /// <summary>
        /// 获取POP登录密码（解密登录密码))
        /// </summary>
        [NotMapped]
        [IgnoreLogging]
        public string PopLoginPassword
        {
            get
            {
                // Same pattern as SmtpLoginPassword, applied to the POP login password.
                return EncryptUtility.DecryptPassword(POPLoginPassword, cryptKey);
            }
            set
            {
                POPLoginPassword = EncryptUtility.EncryptPassword(value, cryptKey);
            }
        }

        /// <summary>
        /// 取得或设置发件人邮件地址
        /// </summary>
        public string SenderMailAddress { get; set; }

        /// <summary>
        /// 获取或设置测试邮件发送地址
        /// </summary>
        public string TestSendAddress { get; set; }

        /// <summary>
        /// 更新SMTP连接设置表的值（除ID以外）
        /// </summary>
        /// <param name="sourceConnectionSetting">SMTP连接设置表(更新原) - 如果为空引发异常</param>
        /// <remarks>传递参数的内容，不验证。</remarks>
        public void Update(SMTPConnectionSetting sourceConnectionSetting)
        {
            // Id is not copied, so the target keeps its own key. A null source throws
            // NullReferenceException on this first read, before any field changes.
            SMTPServerAddress = sourceConnectionSetting.SMTPServerAddress;
            SMTPServerPort = sourceConnectionSetting.SMTPServerPort;
            CryptMethod = sourceConnectionSetting.CryptMethod;
            AuthMethod = sourceConnectionSetting.AuthMethod;
            SMTPLoginId = sourceConnectionSetting.SMTPLoginId;
            // The encrypted value is copied directly rather than through SmtpLoginPassword, so
            // there is no decrypt and re-encrypt round trip and the stored text stays identical.
            SMTPLoginPassword = sourceConnectionSetting.SMTPLoginPassword;
            POPServerAddress = sourceConnectionSetting.POPServerAddress;
            POPServerPort = sourceConnectionSetting.POPServerPort;
            POPLoginId = sourceConnectionSetting.POPLoginId;
            // Same direct copy, here for the encrypted POP password.
            POPLoginPassword = sourceConnectionSetting.POPLoginPassword;
            SenderMailAddress = sourceConnectionSetting.SenderMailAddress;
            TestSendAddress = sourceConnectionSetting.TestSendAddress;
        }
    }
}
