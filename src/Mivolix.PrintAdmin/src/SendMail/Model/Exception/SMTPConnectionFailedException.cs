/*
 * Raised when connecting, logging in or disconnecting at the SMTP server fails, with the cause as
 * the inner exception.
 */
using System;
using Mivolix.PrintAdmin.Common.Exception;

namespace Mivolix.PrintAdmin.SendMail.Model.Exception
{
    [Serializable()]
    public class SMTPConnectionFailedException : PrintAdminException
    {
        public SMTPConnectionFailedException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
