// スタブ: SQLite (Microsoft.Data.Sqlite) 用の最小の EF6 プロバイダー。SendMail のジョブが出すコマンドツリー
// （LIMIT 付き SELECT、ID を返す INSERT、UPDATE）だけを SQL にします。
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace Stubs.SqliteEF6
{
    /// <summary>
    /// コマンドツリーを SQLite の SQL にする EF6 プロバイダー
    /// </summary>
    public class SqliteProviderServices : DbProviderServices
    {
        /// <summary>
        /// プロバイダー名
        /// </summary>
        public const string ProviderInvariantName = "Microsoft.Data.Sqlite";

        /// <summary>
        /// インスタンス
        /// </summary>
        public static readonly SqliteProviderServices Instance = new SqliteProviderServices();

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return "SQLite";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new SqliteProviderManifest();
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            SqliteCommand objCommand = new SqliteCommand();
            objCommand.CommandText = new SqlBuilder(objCommand).Build(commandTree);
            return CreateCommandDefinition(objCommand);
        }

        protected override DbCommand CloneDbCommand(DbCommand fromDbCommand)
        {
            SqliteCommand objCommand = new SqliteCommand(fromDbCommand.CommandText);
            foreach (SqliteParameter objParameter in fromDbCommand.Parameters)
            {
                objCommand.Parameters.AddWithValue(objParameter.ParameterName, objParameter.Value);
            }
            return objCommand;
        }

        /// <summary>
        /// コマンドツリーから SQL を組み立てます。定数はパラメータにします。
        /// </summary>
        private sealed class SqlBuilder
        {
            private readonly SqliteCommand command;

            public SqlBuilder(SqliteCommand objCommand)
            {
                command = objCommand;
            }

            public string Build(DbCommandTree commandTree)
            {
                switch (commandTree)
                {
                    case DbQueryCommandTree objQuery:
                        return Sql(objQuery.Query);
                    case DbInsertCommandTree objInsert:
                        string strInsert = "INSERT INTO " + Table(objInsert.Target.Expression)
                            + " (" + string.Join(", ", objInsert.SetClauses.Cast<DbSetClause>().Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name)))
                            + ") VALUES (" + string.Join(", ", objInsert.SetClauses.Cast<DbSetClause>().Select(c => Sql(c.Value))) + ");";
                        if (objInsert.Returning != null)
                        {
                            strInsert += " SELECT " + Sql(objInsert.Returning) + " FROM " + Table(objInsert.Target.Expression) + " AS " + Quote(objInsert.Target.VariableName)
                                + " WHERE " + Quote(objInsert.Target.VariableName) + ".rowid = last_insert_rowid();";
                        }
                        return strInsert;
                    case DbUpdateCommandTree objUpdate:
                        return "UPDATE " + Table(objUpdate.Target.Expression) + " AS " + Quote(objUpdate.Target.VariableName)
                            + " SET " + string.Join(", ", objUpdate.SetClauses.Cast<DbSetClause>().Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name) + " = " + Sql(c.Value)))
                            + " WHERE " + Sql(objUpdate.Predicate) + ";";
                    // In this stub only query, insert and update trees become SQL and a delete or
                    // function tree throws NotSupportedException, whereas a complete EF6 provider
                    // also generates DELETE statements and function calls.
                    default:
                        throw new NotSupportedException(commandTree.GetType().Name);
                }
            }

            private string Sql(DbExpression objExpression)
            {
                switch (objExpression)
                {
                    case DbScanExpression objScan:
                        return "SELECT * FROM " + Table(objScan);
                    case DbLimitExpression objLimit:
                        return "SELECT * FROM (" + Sql(objLimit.Argument) + ") LIMIT " + Sql(objLimit.Limit);
                    case DbProjectExpression objProject:
                        return "SELECT " + Sql(objProject.Projection) + " FROM (" + Sql(objProject.Input.Expression) + ") AS " + Quote(objProject.Input.VariableName);
                    case DbNewInstanceExpression objNew:
                        IList<EdmProperty> objColumns = ((RowType)objNew.ResultType.EdmType).Properties;
                        return string.Join(", ", objNew.Arguments.Select((a, i) => Sql(a) + " AS " + Quote(objColumns[i].Name)));
                    case DbPropertyExpression objProperty:
                        return Sql(objProperty.Instance) + "." + Quote(objProperty.Property.Name);
                    case DbVariableReferenceExpression objVariable:
                        return Quote(objVariable.VariableName);
                    case DbComparisonExpression objComparison when objComparison.ExpressionKind == DbExpressionKind.Equals:
                        return Sql(objComparison.Left) + " = " + Sql(objComparison.Right);
                    case DbNullExpression:
                        return "NULL";
                    case DbConstantExpression objConstant:
                        string strName = "@p" + command.Parameters.Count;
                        command.Parameters.AddWithValue(strName, objConstant.Value);
                        return strName;
                    // Everything except scans, limits, projections, row constructors, property and
                    // variable references, equality comparisons, nulls and constants throws in
                    // this stub, so filters, joins, sorts and other operators that a complete
                    // provider translates are refused.
                    default:
                        throw new NotSupportedException(objExpression.ExpressionKind.ToString());
                }
            }

            private static string Table(DbExpression objExpression)
            {
                EntitySetBase objTarget = ((DbScanExpression)objExpression).Target;
                return Quote(objTarget.Table ?? objTarget.Name);
            }

            private static string Quote(string strName)
            {
                return "\"" + strName.Replace("\"", "\"\"") + "\"";
            }
        }
    }
}
