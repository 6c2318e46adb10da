using System;
using System.Data;

namespace SoldeVex.PriveBex.Common
{
    public static class DataRowExtension
    {
        /// <summary>
        /// The column's value as text, "" for DBNull.
        /// </summary>
        public static string GetFieldValueAsString(this DataRow row, string column)
        {
            return row[column] == DBNull.Value ? string.Empty : row[column].ToString();
        }
    }
}
