/*
 * Collects configuration log entries in memory: Store snapshots an object's public properties as
 * strings by reflection and appends one entry, and LogEntry returns that same list in the order
 * entries were added.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Mivolix.PrintAdmin.Common.Logger.Enum;

namespace Mivolix.PrintAdmin.Common.Logger
{
    /// <summary>
    /// 構成ログを蓄積するクラス
    /// </summary>
    public class ConfigurationLogContainer
    {
        #region Private Field

        /// <summary>
        /// 構成ログ
        /// </summary>
        private readonly List<ConfigurationLogEntry> logEntry = new List<ConfigurationLogEntry>();

        #endregion

        #region Public Property

        /// <summary>
        /// 構成ログを取得します。
        /// </summary>
        public IList<ConfigurationLogEntry> LogEntry
        {
            // Returns the live list, not a copy, so changes made by callers show up in the
            // container.
            get { return logEntry; }
        }

        #endregion

        #region Public Method

        /// <summary>
        /// 操作と対象の現在値を構成ログに追加します（IgnoreLogging のプロパティは除く）。
        /// </summary>
        /// <param name="operationType">操作種別</param>
        /// <param name="obj">対象</param>
        public void Store(OperationType operationType, object obj)
        {
            Dictionary<string, string> objValues = new Dictionary<string, string>();
            // A null obj throws here at GetType; an object with no public instance properties
            // still adds an entry, with an empty value map.
            foreach (PropertyInfo objProperty in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!objProperty.IsDefined(typeof(IgnoreLoggingAttribute), true))
                {
                    // Convert.ToString turns a null property value into an empty string; assigning
                    // by key means a repeated property name keeps the last value instead of
                    // throwing.
                    objValues[objProperty.Name] = Convert.ToString(objProperty.GetValue(obj));
                }
            }
            logEntry.Add(new ConfigurationLogEntry { Operation = operationType, StrTarget = obj.GetType().Name, ObjValues = objValues });
        }

        #endregion
    }
}
