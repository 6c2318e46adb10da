using SoldeVex.PriveBex.Data.Access;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVex.PriveBex.Data.Core
{
    /// <summary>
    /// Named data stores: SQL kept in the SSTORE table, whose values are the parameters @p0, @p1 … in order.
    /// </summary>
    public class StoreData
    {
        private static StoreData instance = null;

        public static StoreData Instance
        {
            get { if (instance == null) instance = new StoreData(); return instance; }
        }

        /// <summary>
        /// Runs the store with _params and returns its rows as text; an unknown store or a failing query puts
        /// the reason into errorMessage.
        /// </summary>
        public IEnumerable<Dictionary<string, string>> LoadDataSource(string storeName, object[] _params, string token, ref string errorMessage)
        {
            Dictionary<string, object> store = DatabaseFactory.Create().GetData("SSTORE", WhereClause.AllEqual("StoreName", storeName)).FirstOrDefault();
            if (store == null)
            {
                errorMessage = string.Format("Store {0} does not exist.", storeName);
                return new List<Dictionary<string, string>>();
            }

            DbParameter[] noParams = new DbParameter[0];
            DbParameter[] parameters = _params.Select((p, i) => new DbParameter() { Name = "@p" + i, Value = p }).ToArray();
            return DatabaseFactory.CreateAccess().ExecuteToDictionary(parameters, ref noParams, store["StoreQuery"].ToString(), ref errorMessage)
                .Select(row => row.ToDictionary(c => c.Key, c => c.Value.ToString(), StringComparer.OrdinalIgnoreCase))
                .ToList();
        }
    }
}
