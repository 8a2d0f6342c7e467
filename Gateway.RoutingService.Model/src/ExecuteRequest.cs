/*
 * Request and response shapes for three operations: execute, notify and cancel. Each request
 * carries a string-keyed routing dictionary, a message and a workflow instance key, and notify
 * adds an event name. Every response class has no members.
 */
using System.Collections.Generic;

namespace Gateway.RoutingService.Model {
    public class NotifyResponse {
        public NotifyResponse() {
        }
    }

    public class NotifyRequest {
        public string EventName { get; set; }

        public IDictionary<string, string> RoutingInfo { get; set; }

        public string Message { get; set; }

        public string WorkflowInstanceKey { get; set; }
    }

    public class CancelRequest {
        public IDictionary<string, string> RoutingInfo { get; set; }

        public string Message { get; set; }

        public string WorkflowInstanceKey { get; set; }
    }

    public class CancelResponse {
        public CancelResponse() {
        }
    }

    public class ExecuteRequest {
        /// <summary>
        /// Like every property here, RoutingInfo starts null until a caller assigns it, because
        /// nothing here creates a dictionary.
        /// </summary>
        public IDictionary<string, string> RoutingInfo { get; set; }

        public string Message { get; set; }

        public string WorkflowInstanceKey { get; set; }
    }

    public class ExecuteResponse {
        public ExecuteResponse() {
        }
    }
}
