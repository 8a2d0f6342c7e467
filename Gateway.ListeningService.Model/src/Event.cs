/*
 * Plain data class pairing an Id with a listener name, string criteria and a workflow instance
 * key.
 */
using System.Collections.Generic;

namespace Gateway.ListeningService.Model
{
    public class Event
    {
        public string Id { get; set; }

        public string ListenerName { get; set; }
        /// <summary>
        /// Nothing initializes this map, so it stays null until a caller assigns one.
        /// </summary>
        public IDictionary<string, string> Criteria { get; set; }
        public string WorkflowInstanceKey { get; set; }
    }
}
