/*
 * Declares three ways to dispatch a message for a workflow instance (execute, cancel and notify an
 * event), each steered by a routing dictionary.
 */
using System.Collections.Generic;

namespace Gateway.Business.Routing
{
    public interface IRouter
    {
        void Route(IDictionary<string, string> routingInfo, string message, string workflowInstanceKey);
        void RouteCancel(IDictionary<string, string> routingInfo, string message, string workflowInstanceKey);
        void RouteNotify(IDictionary<string, string> routingInfo, string eventName, string message, string workflowInstanceKey);
    }
}
