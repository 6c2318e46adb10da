/*
 * Registers WCF services with ASP.NET routing through one shared instance, so requests under the
 * prefix reach a host that WebServiceHostFactory builds for the given service type.
 */
using System;
using System.ServiceModel.Activation;
using System.Web.Routing;

namespace SoldeVex.PriveBex.Core.Web
{
    public class ServiceManager
    {
        private static ServiceManager instance = null;

        public static ServiceManager Instance
        {
            get { if (instance == null) instance = new ServiceManager(); return instance; }
        }

        /// <summary>
        /// Adds a WCF web service route for serviceType at routePrefix.
        /// </summary>
        public void AddServiceRoute(RouteCollection routes, string routePrefix, Type serviceType)
        {
            routes.Add(new ServiceRoute(routePrefix, new WebServiceHostFactory(), serviceType));
        }
    }
}
