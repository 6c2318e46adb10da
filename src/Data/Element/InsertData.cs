/*
 * Inserts rows into a named table, one insert per row, each dictionary key naming a column, and
 * reports the outcome through the message passed by reference.
 */
using SoldeVex.PriveBex.Core.Application.Message;
using SoldeVex.PriveBex.Data.Access;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVex.PriveBex.Data.Element
{
    public enum ActionSave
    {
        Add
    }

    public class InsertData
    {
        /// <summary>
        /// Adds each row to the table, its keys being the columns. message tells how it went: "Success", or the
        /// database's error.
        /// </summary>
        public void SaveTableData(string tableName, IEnumerable<Dictionary<string, object>> rows, ActionSave action, string token, ref SolreraMessage message)
        {
            // The message starts as success and is replaced only when an insert throws.
            message = new SolreraMessage() { type = MessageType.Info, text = "Success" };
            try
            {
                IDatabase db = DatabaseFactory.Create();
                foreach (Dictionary<string, object> row in rows)
                {
                    // Every value goes in as Varchar, whatever its runtime type.
                    db.InsertData(tableName, row.Select(c => new SolreraDataField() { FieldName = c.Key, FieldDataType = DataType.Varchar, DataValue = c.Value }).ToList());
                }
            }
            catch (Exception ex)
            {
                // The loop stops at the first row that throws, so the rows after it are not tried.
                message = new SolreraMessage() { type = MessageType.Error, text = ex.Message };
            }
        }
    }
}
