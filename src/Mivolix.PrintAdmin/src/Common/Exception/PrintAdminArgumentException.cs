/*
 * Exception for invalid arguments, derived from PrintAdminException so callers can catch it
 * through the base type.
 */
using System;

namespace Mivolix.PrintAdmin.Common.Exception
{
    /// <summary>
    /// 引数が不正なときの例外
    /// </summary>
    [Serializable()]
    public class PrintAdminArgumentException : PrintAdminException
    {
        public PrintAdminArgumentException()
        {
        }

        /// <summary>
        /// Passes the message and the cause to the base.
        /// </summary>
        public PrintAdminArgumentException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
