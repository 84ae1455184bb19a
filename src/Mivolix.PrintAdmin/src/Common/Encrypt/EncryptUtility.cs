/*
 * Encrypts and decrypts password strings with AES-CBC; both public methods go through CreateAes,
 * so they derive the same key from the key text, and the stored ciphertext carries its own random
 * IV in front.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Mivolix.PrintAdmin.Common.Encrypt
{
    /// <summary>
    /// パスワードの暗号化・復号（AES、キー文字列の SHA-256 を鍵とし、IV を先頭に付けた Base64）
    /// </summary>
    public static class EncryptUtility
    {
        #region Public Method

        /// <summary>
        /// パスワードを暗号化します。
        /// </summary>
        /// <param name="strValue">平文（null はそのまま null）</param>
        /// <param name="strKey">暗号化キー</param>
        /// <returns>暗号文</returns>
        public static string EncryptPassword(string strValue, string strKey)
        {
            if (null == strValue)
            {
                return null;
            }
            using (Aes objAes = CreateAes(strKey))
            {
                // EncryptCbc uses its default PKCS7 padding, so a 5-byte UTF-8 password becomes 16
                // cipher bytes; with the 16-byte IV in front that is 32 bytes, or 44 Base64
                // characters.
                byte[] objCipher = objAes.EncryptCbc(Encoding.UTF8.GetBytes(strValue), objAes.IV);
                byte[] objData = new byte[objAes.IV.Length + objCipher.Length];
                objAes.IV.CopyTo(objData, 0);
                objCipher.CopyTo(objData, objAes.IV.Length);
                return Convert.ToBase64String(objData);
            }
        }

        /// <summary>
        /// パスワードを復号します。
        /// </summary>
        /// <param name="strValue">暗号文（null はそのまま null）</param>
        /// <param name="strKey">暗号化キー</param>
        /// <returns>平文</returns>
        public static string DecryptPassword(string strValue, string strKey)
        {
            if (null == strValue)
            {
                return null;
            }
            byte[] objData = Convert.FromBase64String(strValue);
            using (Aes objAes = CreateAes(strKey))
            {
                // The IV length comes from the block size (128 bits gives 16 bytes), matching
                // where EncryptPassword put the IV; the remaining bytes are ciphertext, and
                // decryption needs the same key text.
                int ivLength = objAes.BlockSize / 8;
                return Encoding.UTF8.GetString(objAes.DecryptCbc(objData.AsSpan(ivLength), objData.AsSpan(0, ivLength)));
            }
        }

        #endregion

        #region Private Method

        /// <summary>
        /// キー文字列から AES を生成します（IV は乱数）。
        /// </summary>
        /// <param name="strKey">暗号化キー</param>
        /// <returns>AES</returns>
        private static Aes CreateAes(string strKey)
        {
            Aes objAes = Aes.Create();
            // Hashing the key text gives 32 bytes, an AES-256 key, whatever the text's length; the
            // IV stays the random one Aes.Create made.
            objAes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(strKey));
            return objAes;
        }

        #endregion
    }
}
