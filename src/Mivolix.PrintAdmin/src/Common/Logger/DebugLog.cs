/*
 * Builds trace writers tagged with the caller's method name, which is captured once when Write is
 * called.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Mivolix.PrintAdmin.Common.Logger
{
    /// <summary>
    /// デバッグログ（トレースへ出力）
    /// </summary>
    public static class DebugLog
    {
        #region Public Method

        /// <summary>
        /// 値を書き込むデリゲート
        /// </summary>
        /// <param name="objValues">出力する値</param>
        public delegate void LogWriter(params object[] objValues);

        /// <summary>
        /// 呼び出し元メソッド名と値をトレースへ書き込むデリゲートを返します。
        /// </summary>
        /// <param name="strMethodName">呼び出し元メソッド名（コンパイラが設定）</param>
        /// <returns>値を書き込むデリゲート</returns>
        public static LogWriter Write([CallerMemberName] string strMethodName = "")
        {
            return delegate (object[] objValues)
            {
                // A writer called as w("a", 1) from a method named Print emits "Print(a, 1)"; a
                // null array becomes one null element, which Join prints as empty, so the line
                // reads "Print()".
                Trace.WriteLine(strMethodName + "(" + string.Join(", ", objValues ?? new object[] { null }) + ")");
            };
        }

        #endregion
    }
}
