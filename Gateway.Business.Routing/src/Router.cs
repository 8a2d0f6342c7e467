/*
 * Dispatches workflow messages to a named agent. Each public method rejects a null
 * workflowInstanceKey. It then uses GetAgent to read the "AgentName" entry of routingInfo and
 * resolve that name through the injected agent service, and calls Execute, Cancel or Notify on the
 * result. No state is kept between calls beyond that service.
 */
using System;
using System.Collections.Generic;

namespace Gateway.Business.Routing
{
    public class Router : IRouter
    {
        private readonly IAgentService _agentService;

        public Router(IAgentService agentService)
        {
            _agentService = agentService;
        }

        public void Route(IDictionary<string, string> routingInfo, string message, string workflowInstanceKey)
        {
            // The key check runs before the agent lookup, so a null key fails with
            // ArgumentNullException even when routingInfo also lacks an agent name.
            if (workflowInstanceKey == null) throw new ArgumentNullException("workflowInstanceKey");

            GetAgent(routingInfo).Execute(message, workflowInstanceKey);
        }

        public void RouteCancel(IDictionary<string, string> routingInfo, string message, string workflowInstanceKey)
        {
            if (workflowInstanceKey == null) throw new ArgumentNullException("workflowInstanceKey");

            GetAgent(routingInfo).Cancel(message, workflowInstanceKey);
        }

        public void RouteNotify(IDictionary<string, string> routingInfo, string eventName, string message, string workflowInstanceKey)
        {
            if (workflowInstanceKey == null) throw new ArgumentNullException("workflowInstanceKey");

            GetAgent(routingInfo).Notify(eventName, message, workflowInstanceKey);
        }

        private IAgentBu GetAgent(IDictionary<string, string> routingInfo)
        {
            string agentName;
            // The lookup uses the exact key "AgentName". If it is absent, an ArgumentException is
            // thrown without a parameter name, unlike the unknown-agent case below.
            if (!routingInfo.TryGetValue("AgentName", out agentName)) throw new ArgumentException("AgentName key not found in routing information");

            IAgentBu agent;
            if (!_agentService.TryGetAgentByName(agentName, out agent))
            {
                throw new ArgumentException(string.Format("There no agent with the provided name '{0}'.", agentName), "routingInfo");
            }

            return agent;
        }
    }
}
