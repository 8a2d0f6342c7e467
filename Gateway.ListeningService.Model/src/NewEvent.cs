/*
 * Plain data class with Event's listener name, criteria and workflow key but no Id.
 */
using System.Collections.Generic;

namespace Gateway.ListeningService.Model
{
    public class NewEvent
    {
        public string ListenerName { get; set; }
        public IDictionary<string, string> Criteria { get; set; }
        public string WorkflowInstanceKey { get; set; }
        /// <summary>
        /// The callback URL and operation are extra fields that Event does not have.
        /// </summary>
        public string CallbackUrl { get; set; }
        public string CallbackOperation { get; set; }
    }
}
