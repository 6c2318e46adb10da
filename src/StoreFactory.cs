/*
 * Loads named data stores through StoreData. An error that StoreData reports ends up in the
 * errorMessage output instead of being thrown to the caller.
 */
using SoldeVex.PriveBex.Data.Core;
using System;
using System.Collections.Generic;

namespace SoldeVex.PriveBex.Business.Core
{
    public class StoreFactory
    {
        private static StoreFactory instance = null;

        public static StoreFactory Instance
        {
            get { if (instance == null) instance = new StoreFactory(); return instance; }
        }

        public IEnumerable<Dictionary<string, string>> LoadStore(string storeName, object[] _params, string Token, ref string errorMessage)
        {
            IEnumerable<Dictionary<string, string>> storeData = new List<Dictionary<string, string>>();

            try {
                // A reported error is rethrown and caught below, which leaves errorMessage with
                // the same text. storeData still holds what LoadDataSource returned, so callers
                // must check errorMessage rather than rely on an empty result. If LoadDataSource
                // throws, the empty list is returned.
                storeData = StoreData.Instance.LoadDataSource(storeName, _params, Token, ref errorMessage);
                if(! string.IsNullOrWhiteSpace(errorMessage)) {
                    throw new Exception(errorMessage);
                }
            }
            catch(Exception ex) {
                errorMessage = ex.Message;
            }
            
            return storeData;
        }
    }
}
