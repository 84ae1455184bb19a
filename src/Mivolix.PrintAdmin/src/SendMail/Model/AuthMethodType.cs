namespace Mivolix.PrintAdmin.SendMail.Model
{
    /// <summary>
    /// 認証方式
    /// </summary>
    public enum AuthMethodType
    {
        /// <summary>
        /// なし
        /// </summary>
        None = 0,
        /// <summary>
        /// SMTP認証
        /// </summary>
        SMTP_Authentication = 1,
        /// <summary>
        /// POP before SMTP
        /// </summary>
        POPbeforeSMTP = 2,
    }
}
