using System.Collections.Generic;
using System.Data;

namespace SoldeVex.PriveBex.Data.Access
{
    /// <summary>
    /// Table access by name. Table names, column names and column expressions go into the SQL as written;
    /// every value is a parameter.
    /// </summary>
    public interface IDatabase
    {
        IEnumerable<Dictionary<string, object>> GetData(string tableName, List<WhereClause> where);
        IEnumerable<Dictionary<string, object>> GetData(string tableName, List<string> columns, List<WhereClause> where);
        int InsertData(string tableName, List<SolreraDataField> fields);
        int UpdateData(string tableName, List<SolreraDataField> fields, List<WhereClause> where);
        DataSet GetDataSetByQuery(bool isStoredProcedure, string query, ref string errorMessage);
    }
}
