/*
 * Publishes web services as URL routes. Four built-in services are listed in code, services stored
 * in the database are appended, and each one is mapped to a route named after it with a .svc
 * suffix. Entries whose assembly cannot be loaded, or whose class is not found, are skipped
 * without notice.
 */
using SoldeVex.PriveBex.Core.Util;
using SoldeVex.PriveBex.Core.Web;
using SoldeVex.PriveBex.Data.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Routing;

namespace SoldeVex.PriveBex.Business.Core
{
    public class ServiceFactory
    {
        private static ServiceFactory instance = null;

        public static ServiceFactory Instance
        {
            get { if (instance == null) instance = new ServiceFactory(); return instance; }
        }

        /// <summary>
        /// Internal Service Needed by PriveBex Version Core applications
        /// </summary>
        /// <returns></returns>
        private List<ServiceCatalog> GetListCoreInternalService()
        {
            List<ServiceCatalog> listOfServices = new List<ServiceCatalog>();
            listOfServices.Add(new ServiceCatalog() { ServiceRouteName = "Authentication", ServiceClass = "SoldeVex.PriveBex.Service.Core.Authentication", ServiceAssembly = "SoldeVex.PriveBex.Service.Core" });
            listOfServices.Add(new ServiceCatalog() { ServiceRouteName = "Element", ServiceClass = "SoldeVex.PriveBex.Service.Core.Element", ServiceAssembly = "SoldeVex.PriveBex.Service.Core" });
            listOfServices.Add(new ServiceCatalog() { ServiceRouteName = "UserControl", ServiceClass = "SoldeVex.PriveBex.Service.Core.UserControl", ServiceAssembly = "SoldeVex.PriveBex.Service.Core" });
            listOfServices.Add(new ServiceCatalog() { ServiceRouteName = "ORM", ServiceClass = "SoldeVex.PriveBex.Service.Core.ORMData", ServiceAssembly = "SoldeVex.PriveBex.Service.Core" });
            return listOfServices;
        }

        /// <summary>
        /// Register Service to URL Route
        /// </summary>
        /// <param name="routes"></param>
        public void RegisterServiceToSystem(RouteCollection routes)
        {
            List<ServiceCatalog> listOfServices = GetListCoreInternalService();

            //Merging List of Services with Database Service
            List<ServiceCatalog> DatabaseServices = ServiceData.Instance.GetServices();
            // Database entries follow the built-in ones, so the built-ins are registered first.
            listOfServices.AddRange(DatabaseServices);

            foreach (ServiceCatalog service in listOfServices)
            {
                var serviceAssembly = ReflectionUtil.Instance.LoadAssemblyByName(service.ServiceAssembly);
                if (serviceAssembly != null)
                {
                    // The type is matched by a substring of its full name, and the first hit in
                    // GetTypes order wins. A class name that is the start of a longer one in the
                    // same assembly can bind to either type.
                    Type serviceType = serviceAssembly.GetTypes().Where(x => x.FullName.Contains(service.ServiceClass)).FirstOrDefault();
                    if (serviceType != null)
                    {
                        // For example, route name "ORM" becomes "ORM.svc", served by the ORMData
                        // class.
                        ServiceManager.Instance.AddServiceRoute(routes, string.Format("{0}.svc", service.ServiceRouteName), serviceType);
                    }
                }
            }
        }
    }
}
