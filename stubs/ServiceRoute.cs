// Stand-in: Mono has no System.ServiceModel.Activation.ServiceRoute. This plain route for the prefix keeps the
// host factory and the service type and does nothing more; it serves no request.
using System.Web.Routing;

namespace System.ServiceModel.Activation
{
    public class ServiceRoute : Route
    {
        public ServiceRoute(string routePrefix, ServiceHostFactoryBase serviceHostFactory, Type serviceType)
            : base(routePrefix + "/{*pathInfo}", new StopRoutingHandler())
        {
            ServiceHostFactory = serviceHostFactory;
            ServiceType = serviceType;
        }

        public ServiceHostFactoryBase ServiceHostFactory { get; private set; }
        public Type ServiceType { get; private set; }
    }
}
