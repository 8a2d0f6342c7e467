/*
 * POST handlers that pass each request's routing info, message and workflow instance key to the
 * router, then return a new response of the matching type with nothing set. If the router throws,
 * the exception propagates instead of a response being returned.
 */
using Gateway.Business.Routing;
using Gateway.DependencyInjection;
using Gateway.RoutingService.Model;

namespace Gateway.RoutingService
{
    /// <summary>
    /// The routing entry points: each request is handed to the router.
    /// </summary>
    public partial class Service
    {
        private IContainer _container;
        private IRouter _router;

        public object Post(ExecuteRequest request)
        {
            _router.Route(request.RoutingInfo, request.Message, request.WorkflowInstanceKey);
            return new ExecuteResponse();
        }

        public object Post(CancelRequest request)
        {
            _router.RouteCancel(request.RoutingInfo, request.Message, request.WorkflowInstanceKey);
            return new CancelResponse();
        }

        public object Post(NotifyRequest request)
        {
            // Notify also passes the event name, as the second of the router's arguments.
            _router.RouteNotify(request.RoutingInfo, request.EventName, request.Message, request.WorkflowInstanceKey);
            return new NotifyResponse();
        }
    }
}
