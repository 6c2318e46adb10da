/*
 * Builds SQL text for the table helpers and hands it to DbAccess with every value as a named
 * parameter. Inserts and updates number their values @f0, @f1 and so on, and the where-list
 * continues with @w names numbered from the parameter count, so the two sets never share a name.
 * Raw queries go through GetDataSetByQuery, which reports failure through the ref message instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SoldeVex.PriveBex.Data.Access
{
    /// <summary>
    /// IDatabase over DbAccess. GetData reads every row before it returns; InsertData and UpdateData throw on a
    /// database error.
    /// </summary>
    public class Database : IDatabase
    {
        /// <summary>
        /// Only these four operators can be written; each WhereClauseOperator maps to its SQL sign.
        /// </summary>
        private static readonly Dictionary<WhereClauseOperator, string> operators = new Dictionary<WhereClauseOperator, string>()
        {
            { WhereClauseOperator.Equal, "=" },
            { WhereClauseOperator.NotEqual, "<>" },
            { WhereClauseOperator.GreaterThanEqual, ">=" },
            { WhereClauseOperator.LessThanEqual, "<=" }
        };

        private DbAccess access;

        public Database(DbAccess access)
        {
            this.access = access;
        }

        /// <summary>
        /// An empty column list selects every column.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetData(string tableName, List<WhereClause> where)
        {
            return GetData(tableName, new List<string>(), where);
        }

        public IEnumerable<Dictionary<string, object>> GetData(string tableName, List<string> columns, List<WhereClause> where)
        {
            List<DbParameter> parameters = new List<DbParameter>();
            // For example, SMESSAGE with MessageCode and LangID conditions gives "SELECT * FROM
            // SMESSAGE WHERE @w0 = MessageCode AND @w1 = LangID"; with no conditions the where
            // part is empty.
            string sql = string.Format("SELECT {0} FROM {1}{2}", columns.Count > 0 ? string.Join(", ", columns) : "*", tableName, Where(where, parameters));
            return access.Query(parameters.ToArray(), sql);
        }

        public int InsertData(string tableName, List<SolreraDataField> fields)
        {
            List<DbParameter> parameters = Values(fields);
            string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", tableName, string.Join(", ", fields.Select(f => f.FieldName)), string.Join(", ", parameters.Select(p => p.Name)));
            return access.Execute(parameters.ToArray(), sql);
        }

        public int UpdateData(string tableName, List<SolreraDataField> fields, List<WhereClause> where)
        {
            List<DbParameter> parameters = Values(fields);
            // Values and conditions share one list: two fields give @f0 and @f1, so the first
            // condition becomes @w2.
            string sql = string.Format("UPDATE {0} SET {1}{2}", tableName, string.Join(", ", fields.Select((f, i) => f.FieldName + " = " + parameters[i].Name)), Where(where, parameters));
            return access.Execute(parameters.ToArray(), sql);
        }

        public DataSet GetDataSetByQuery(bool isStoredProcedure, string query, ref string errorMessage)
        {
            try
            {
                return access.ExecuteToDataSet(isStoredProcedure, query);
            }
            catch (Exception ex)
            {
                // On failure the caller receives an empty DataSet with no tables, and errorMessage
                // holds the exception text.
                errorMessage = ex.Message;
                return new DataSet();
            }
        }

        private static List<DbParameter> Values(List<SolreraDataField> fields)
        {
            // Parameter order follows field order, which UpdateData relies on when it pairs field
            // i with parameters[i].
            return fields.Select((f, i) => new DbParameter() { Name = "@f" + i, Value = f.DataValue }).ToList();
        }

        // Written as "target operator field", so GreaterThanEqual reads TargetValue >= field.
        private static string Where(List<WhereClause> where, List<DbParameter> parameters)
        {
            List<string> conditions = new List<string>();
            foreach (WhereClause clause in where)
            {
                string name = "@w" + parameters.Count;
                parameters.Add(new DbParameter() { Name = name, Value = clause.TargetValue });
                conditions.Add(string.Format("{0} {1} {2}", name, operators[clause.Operator], clause.FieldName));
            }
            return conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : "";
        }
    }
}
