/*
 * Raised when connecting or logging in to the POP server fails during POP-before-SMTP, with the
 * cause as the inner exception.
 */
using System;
using Mivolix.PrintAdmin.Common.Exception;

namespace Mivolix.PrintAdmin.SendMail.Model.Exception
{
    [Serializable()]
    public class POPConnectionFailedException : PrintAdminException
    {
        public POPConnectionFailedException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
