/*
 * Parameterless PrintAdminException subtype with no custom message, so it is told apart by its
 * type.
 */
using System;

namespace Mivolix.PrintAdmin.Common.Exception
{
    /// <summary>
    /// 対象が存在しない（処理不要）ときの例外
    /// </summary>
    [Serializable()]
    public class PrintAdminExistException : PrintAdminException
    {
        public PrintAdminExistException()
        {
        }
    }
}
