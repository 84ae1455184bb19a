namespace Mivolix.PrintAdmin.SendMail.Model
{
    /// <summary>
    /// セキュア接続
    /// </summary>
    public enum CryptMethodType
    {
        /// <summary>
        /// なし
        /// </summary>
        None = 0,
        /// <summary>
        /// SSL/TLS
        /// </summary>
        SSL_TLS = 1,
        /// <summary>
        /// StartTLS
        /// </summary>
        StartTLS = 2,
    }
}
