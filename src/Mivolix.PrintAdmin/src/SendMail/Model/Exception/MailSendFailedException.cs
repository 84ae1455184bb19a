/*
 * Raised when a message cannot be sent, either because the client is not connected or because
 * sending failed.
 */
using System;
using Mivolix.PrintAdmin.Common.Exception;

namespace Mivolix.PrintAdmin.SendMail.Model.Exception
{
    [Serializable()]
    public class MailSendFailedException : PrintAdminException
    {
        public MailSendFailedException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
