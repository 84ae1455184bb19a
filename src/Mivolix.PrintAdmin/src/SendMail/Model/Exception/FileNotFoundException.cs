/*
 * Module exception for a missing or unreadable attachment or job file; where System.IO is imported
 * it is written Model.Exception.FileNotFoundException to avoid the name clash.
 */
using System;
using Mivolix.PrintAdmin.Common.Exception;

namespace Mivolix.PrintAdmin.SendMail.Model.Exception
{
    /// <summary>
    /// 发送文件不存在时发出的异常。
    /// </summary>
    [Serializable()]
    public class FileNotFoundException : PrintAdminException
    {
        public FileNotFoundException(string message, System.Exception innerException)
            : base(message, innerException)
        {

        }
    }
}
