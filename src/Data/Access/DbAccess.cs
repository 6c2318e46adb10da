using Npgsql;
using SoldeVex.PriveBex.Data.Core.Enum;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace SoldeVex.PriveBex.Data.Access
{
    /// <summary>
    /// Runs SQL on SQL Server or PostgreSQL. Values travel as parameters; a null value is stored as NULL.
    /// Rows come back as dictionaries whose keys ignore case, as PostgreSQL hands out lower-case names.
    /// </summary>
    public class DbAccess
    {
        private DatabaseType databaseType;
        private string connectionString;

        public DbAccess(DatabaseType databaseType, string server, string database, string user, string password)
        {
            this.databaseType = databaseType;
            if (databaseType == DatabaseType.SqlServer)
                connectionString = new SqlConnectionStringBuilder() { DataSource = server, InitialCatalog = database, UserID = user, Password = password }.ConnectionString;
            else
                connectionString = new NpgsqlConnectionStringBuilder() { Host = server, Database = database, Username = user, Password = password }.ConnectionString;
        }

        /// <summary>
        /// Returns the rows of the query. A failing command puts its error into errorMessage and returns no rows.
        /// </summary>
        public List<Dictionary<string, object>> ExecuteToDictionary(DbParameter[] parameters, ref DbParameter[] ormParams, string sql, ref string errorMessage)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            try
            {
                rows = Query(parameters, sql);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
            return rows;
        }

        /// <summary>
        /// Returns the rows of the query, all read before it returns; a failing command throws.
        /// </summary>
        public List<Dictionary<string, object>> Query(DbParameter[] parameters, string sql)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using (IDbCommand command = CreateCommand(sql, parameters))
            using (command.Connection)
            using (IDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row[reader.GetName(i)] = reader.GetValue(i);
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>
        /// Runs a command that returns no rows and gives the number of rows it touched; a failing command throws.
        /// </summary>
        public int Execute(DbParameter[] parameters, string sql)
        {
            using (IDbCommand command = CreateCommand(sql, parameters))
            using (command.Connection)
            {
                return command.ExecuteNonQuery();
            }
        }

        public DataSet ExecuteToDataSet(bool isStoredProcedure, string sql)
        {
            DataSet dataSet = new DataSet();
            using (IDbCommand command = CreateCommand(sql, new DbParameter[0]))
            using (command.Connection)
            {
                command.CommandType = isStoredProcedure ? CommandType.StoredProcedure : CommandType.Text;
                using (IDataReader reader = command.ExecuteReader())
                {
                    dataSet.Load(reader, LoadOption.OverwriteChanges, "Table");
                }
            }
            return dataSet;
        }

        private IDbCommand CreateCommand(string sql, DbParameter[] parameters)
        {
            IDbConnection connection = databaseType == DatabaseType.SqlServer ? (IDbConnection)new SqlConnection(connectionString) : new NpgsqlConnection(connectionString);
            IDbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (DbParameter parameter in parameters)
            {
                IDbDataParameter dbParameter = command.CreateParameter();
                dbParameter.ParameterName = parameter.Name;
                dbParameter.Value = parameter.Value ?? DBNull.Value;
                command.Parameters.Add(dbParameter);
            }
            connection.Open();
            return command;
        }
    }
}
