/*
 * Holds one outgoing mail job (sender, recipients, subject, body, notice flag and attachment list)
 * and stores it as XML in the mail pool under the configured work directory. Serialize picks a
 * fresh 32-digit job ID, retrying while it collides with an existing job folder, then creates the
 * folder, writes MailJob.xml into it and returns the ID. Deserialize reads that file back from a
 * given job folder. Every path helper goes through MailPoolDirectoryPath, which fixes the layout
 * WorkDirectory/Sendmail/jobId/MailJob.xml and creates the pool folder if it is absent.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using Mivolix.PrintAdmin.SendMail.Model;
using Mivolix.PrintAdmin.SendMail.Model.Exception;
using Mivolix.PrintAdmin.Common.Config;

namespace Mivolix.PrintAdmin.SendMail.Internal
{
    /// <summary>
    /// SMTP通道使用的属性
    /// 并提供对相关属性和处理方法
    /// </summary>
    public class MailContents
    {
        /// <summary>
        /// 生成GUID模式
        /// </summary>
        private readonly string guidMode = "N";

        /// <summary>
        /// 生成ID的重试次数
        /// </summary>
        private readonly int guidRetryCount = 3;

        /// <summary>
        /// Serialize writes and Deserialize reads this fixed file name inside each job folder, so
        /// both sides depend on it.
        /// </summary>
        public static string MailJobFileName
        {
            get { return "MailJob.xml"; }
        }

        /// <summary>
        /// 邮件池文件夹名称
        /// </summary>
        public static string MailPoolDirectoryName
        {
            get { return "Sendmail"; }
        }

        /// <summary>
        /// 文件夹分隔符
        /// </summary>
        public static char DirectorySeparator
        {
            // Uses the platform separator, so paths use backslashes on Windows and forward slashes
            // elsewhere.
            get { return Path.DirectorySeparatorChar; }
        }

        /// <summary>
        /// 任务负责人ID
        /// </summary>
        public string StrUserId { get; set; }

        /// <summary>
        /// 发件人地址
        /// </summary>
        public string StrFrom { get; set; }

        /// <summary>
        /// 收件人地址列表
        /// </summary>
        public string[] StrToList { get; set; }

        /// <summary>
        /// 邮件主题
        /// </summary>
        public string StrSubject { get; set; }

        /// <summary>
        /// 邮件正文
        /// </summary>
        public string StrBody { get; set; }

        /// <summary>
        /// 是否为自动通知
        /// </summary>
        /// <remarks>此处要设定的是自动通知的邮件，不是通知收件人是否已读。</remarks>
        public bool IsNotice { get; set; }

        /// <summary>
        /// 邮件附件列表
        /// </summary>
        public MailAttachmentDto[] ObjAttachmentContentsList { get; set; }

        /// <summary>
        /// 生成邮件池目录路径
        /// </summary>
        /// <returns></returns>
        public static string MailPoolDirectoryPath()
        {
            // Joins the work directory, the separator and the pool name; for example, a work
            // directory of D:\work gives D:\work\Sendmail on Windows. Each call creates the folder
            // if it is missing. Any exception inside this block yields null, so callers see a null
            // path rather than the cause.
            try
            {
                string strDirPath = FileSection.Instance.WorkDirectory + DirectorySeparator + MailPoolDirectoryName;
                if (!Directory.Exists(strDirPath))
                {
                    Directory.CreateDirectory(strDirPath);
                }
                return strDirPath;
            }
            catch (Exception)
            {
                //返回空
                return null;
            }
        }
        /// <summary>
        /// 序列化MailContents，ID使用32位的Guid，最多限制重试3次，返回ID。
        /// </summary>
        /// <returns></returns>
        public string Serialize()
        {
            // jobDir starts empty, later holds the job folder and then the file path, so the
            // wrapping exception at the end names whichever stage was reached.
            string jobDir = string.Empty;
            string jobId = string.Empty;
            try
            {
                // count is declared outside the loop so the check after it can tell whether all
                // guidRetryCount attempts (3) ended in a collision.
                int count = 0;
                for (; count < guidRetryCount; count++)
                {
                    jobId = CreateJobId();
                    // The pool is listed again on every attempt; if MailPoolDirectoryPath returned
                    // null, GetDirectories throws and the outer catch wraps the error.
                    string[] strDirPaths = Directory.GetDirectories(MailPoolDirectoryPath());
                    //文件夹不存在。生成的ID就是唯一ID。
                    if (strDirPaths == null || strDirPaths.Length == 0)
                    {
                        //中断循环。
                        break;
                    }
                    bool isDuplicated = false;
                    // A collision is any existing folder path that contains the new ID as a
                    // substring, not only an exact folder-name match.
                    for (int i = 0; i < strDirPaths.Length; i++)
                    {
                        //ID有重复的情况
                        if (strDirPaths[i].Contains(jobId))
                        {
                            isDuplicated = true;
                            //ID的重复检测中断。
                            break;
                        }
                    }
                    //没有重复，ID是唯一的，中断循环。
                    if (!isDuplicated)
                    {
                        break;
                    }
                }
                //如果重试次数用尽仍未生成唯一ID，则抛出异常。
                if (guidRetryCount <= count)
                {
                    // Reached only when all three IDs collided. The outer catch below catches this
                    // exception too and wraps it again in a FileOutputException whose message uses
                    // the still-empty jobDir.
                    throw new FileOutputException(string.Format(Resources.Resources.r_lSendMailFileOutput, CreateMailJobDirectory(jobId)), null);
                }
                //自动创建不存在的目录
                jobDir = Directory.CreateDirectory(CreateMailJobDirectory(jobId)).FullName;
                // Declared outside the try so the finally can dispose the stream if the
                // StreamWriter is never built around it.
                FileStream objFileStream = null;
                try
                {
                    //生成序列化对象
                    XmlSerializer objSerializer = new XmlSerializer(typeof(MailContents));
                    jobDir = CreateMailJobFile(jobId);
                    // CreateNew makes the open fail if MailJob.xml already exists in the folder,
                    // so an existing job file is not overwritten.
                    objFileStream = new FileStream(jobDir, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                    // 将当前对象序列化成xml文件
                    using (StreamWriter objStreamWriter = new StreamWriter(objFileStream))
                    {
                        // From here the StreamWriter owns the stream and closes it when the using
                        // block ends; clearing the local keeps the finally from disposing it a
                        // second time.
                        objFileStream = null;
                        // XmlSerializer writes the public read/write instance properties; the
                        // static path properties and the private readonly fields are not part of
                        // the XML.
                        objSerializer.Serialize(objStreamWriter, this);
                    }
                }
                finally
                {
                    if (objFileStream != null)
                    {
                        objFileStream.Dispose();
                    }
                }
                // The returned ID is the name of the job folder created above.
                return jobId;
            }
            catch (Exception objException)
            {
                // Every failure in the block surfaces as one FileOutputException with the original
                // as the inner exception. That covers listing directories, creating the folder,
                // serializing and the collision exception above.
                throw new FileOutputException(string.Format(Resources.Resources.r_lSendMailFileOutput, jobDir), objException);
            }
        }
        /// <summary>
        /// 反序列化MailContents对象。文件不存在返回空,存在抛出异常。
        /// </summary>
        /// <returns></returns>
        public MailContents Deserialize(string directoryPath)
        {
            MailContents obj = null;
            try
            {
                // A missing MailJob.xml counts as "no job" and returns null; directoryPath is the
                // job folder itself, not the pool root.
                if (!File.Exists(directoryPath + DirectorySeparator + MailJobFileName))
                {
                    return null;
                }
                // 生成xml文件序列化对象
                XmlSerializer objSerializer = new XmlSerializer(typeof(MailContents));
                // 打开xml文件
                using (FileStream objFileStream = new FileStream(directoryPath + DirectorySeparator + MailJobFileName, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // 将xml文件反序列化为对象
                    obj = objSerializer.Deserialize(objFileStream) as MailContents;
                }
                return obj;
            }
            catch (Exception objException)
            {
                // Any read or XML error, not only a missing file, is reported as the module's
                // FileNotFoundException naming the full file path.
                throw new Model.Exception.FileNotFoundException(string.Format(Resources.Resources.r_lSendMailFileNotFnd, directoryPath + DirectorySeparator + MailJobFileName), objException);
            }
        }
        /// <summary>
        /// 创建对象每个ID位于文件夹
        /// </summary>
        /// <param name="jobId">对象ID</param>
        /// <returns></returns>
        private string CreateMailJobDirectory(string jobId)
        {
            // Calls MailPoolDirectoryPath again, so it may create the pool folder. If that call
            // returns null, the result is just the separator followed by the ID.
            return MailPoolDirectoryPath() + DirectorySeparator + jobId;
        }
        /// <summary>
        /// 创建对象任务文件路径
        /// </summary>
        /// <param name="jobId">对象</param>
        /// <returns></returns>
        private string CreateMailJobFile(string jobId)
        {
            return CreateMailJobDirectory(jobId) + DirectorySeparator + MailJobFileName;
        }
        /// <summary>
        ///创建唯一ID
        /// </summary>
        /// <returns></returns>
        private string CreateJobId()
        {
            // Format N gives 32 lowercase hex digits with no hyphens or braces, for example
            // 0f8fad5bd9cb469fa16570867728950e.
            return Guid.NewGuid().ToString(guidMode);
        }
    }
}
