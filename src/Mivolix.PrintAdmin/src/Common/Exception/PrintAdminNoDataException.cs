/*
 * PrintAdminException subtype that takes only a message and always passes a null inner exception
 * to the base.
 */
using System;

namespace Mivolix.PrintAdmin.Common.Exception
{
    /// <summary>
    /// データが登録されていないときの例外
    /// </summary>
    [Serializable()]
    public class PrintAdminNoDataException : PrintAdminException
    {
        public PrintAdminNoDataException(string message)
            : base(message, null)
        {
        }
    }
}
