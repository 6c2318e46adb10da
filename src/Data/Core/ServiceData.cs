using SoldeVex.PriveBex.Data.Access;
using System.Collections.Generic;
using System.Linq;

namespace SoldeVex.PriveBex.Data.Core
{
    /// <summary>
    /// A web service: the route name it is served under, and the class and assembly that implement it.
    /// </summary>
    public class ServiceCatalog
    {
        public string ServiceRouteName { get; set; }
        public string ServiceClass { get; set; }
        public string ServiceAssembly { get; set; }
    }

    public class ServiceData
    {
        private static ServiceData instance = null;

        public static ServiceData Instance
        {
            get { if (instance == null) instance = new ServiceData(); return instance; }
        }

        /// <summary>
        /// The services registered in the SSERVICE table.
        /// </summary>
        public List<ServiceCatalog> GetServices()
        {
            return DatabaseFactory.Create().GetData("SSERVICE", new List<WhereClause>())
                .Select(row => new ServiceCatalog() { ServiceRouteName = row["ServiceRouteName"].ToString(), ServiceClass = row["ServiceClass"].ToString(), ServiceAssembly = row["ServiceAssembly"].ToString() })
                .ToList();
        }
    }
}
