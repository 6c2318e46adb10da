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
            DbAccess access = DatabaseFactory.CreateAccess();
            DbParameter[] noParams = new DbParameter[0];
            DbParameter[] storeParams = { new DbParameter() { Name = "@p0", Value = storeName } };
            Dictionary<string, object> store = access.ExecuteToDictionary(storeParams, ref noParams, "SELECT StoreQuery FROM SSTORE WHERE StoreName = @p0", ref errorMessage).FirstOrDefault();
            if (store == null)
            {
                if (string.IsNullOrEmpty(errorMessage))
                    errorMessage = string.Format("Store {0} does not exist.", storeName);
                return new List<Dictionary<string, string>>();
            }

            DbParameter[] parameters = _params.Select((p, i) => new DbParameter() { Name = "@p" + i, Value = p }).ToArray();
            return access.ExecuteToDictionary(parameters, ref noParams, store["StoreQuery"].ToString(), ref errorMessage)
                .Select(row => row.ToDictionary(c => c.Key, c => c.Value.ToString(), StringComparer.OrdinalIgnoreCase))
                .ToList();
        }
    }
}
