/*
 * Wraps any failure while writing a mail job folder or file, keeping the original error as the
 * inner exception.
 */
using System;
using Mivolix.PrintAdmin.Common.Exception;

namespace Mivolix.PrintAdmin.SendMail.Model.Exception
{
    [Serializable()]
    public class FileOutputException : PrintAdminException
    {
        public FileOutputException(string message, System.Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
