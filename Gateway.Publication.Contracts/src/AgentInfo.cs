using System;

namespace Gateway.Publication.Contracts
{
    /// <summary>
    /// Represents basic information required before agent can be published
    /// </summary>
    [Serializable]
    public class AgentInfo
    {
        /// <summary>
        /// END-POINT for a job root
        /// </summary>
        public string JobRootEndpoint { get; set; }
        /// <summary>
        /// Source URL for status
        /// </summary>
        public string StatusUrl { get; set; }
        /// <summary>
        /// Name of the agent
        /// </summary>
        public string AgentName { get; set; }
        /// <summary>
        /// Version of the agent
        /// </summary>
        public string AgentVersion { get; set; }
        /// <summary>
        /// Unique identifier of the agent
        /// </summary>
        public string Uuid { get; set; }
        /// <summary>
        /// Status session identifier
        /// </summary>
        public string SessionId { get; set; }
        /// <summary>
        /// Serial number of the agent
        /// </summary>
        public string SerialNumber { get; set; }
    }
}
