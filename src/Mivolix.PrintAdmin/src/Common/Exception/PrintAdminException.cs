/*
 * Base exception type for PrintAdmin, passing the usual message and inner-exception constructor
 * through to System.Exception.
 */
using System;

namespace Mivolix.PrintAdmin.Common.Exception
{
    /// <summary>
    /// PrintAdmin の例外の基底クラス
    /// </summary>
    [Serializable()]
    public class PrintAdminException : System.Exception
    {
        public PrintAdminException()
        {
        }

        public PrintAdminException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
