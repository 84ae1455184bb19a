using System;

namespace Mivolix.PrintAdmin.Common.Logger
{
    /// <summary>
    /// 構成ログに出力しないプロパティ（パスワード等）
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoreLoggingAttribute : Attribute
    {
    }
}
