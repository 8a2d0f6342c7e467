// Stand-in for ServiceStack v3 (not served): the base class of a self-hosted app host.
namespace ServiceStack.WebHost.Endpoints
{
    using System.Reflection;
    using Support;

    public abstract class AppHostHttpListenerBase : HttpListenerBase
    {
        protected AppHostHttpListenerBase(string serviceName, params Assembly[] assembliesWithServices)
            : base(serviceName, assembliesWithServices)
        {
        }
    }
}
