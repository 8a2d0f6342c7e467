using Gateway.Plugin.Common.Contracts;
using System;
using System.AddIn.Pipeline;

namespace Gateway.Publication.Contracts
{
    /// <summary>
    /// Represents the publisher of the agent
    /// </summary>
    [AddInContract]
    public interface IPublisher : System.AddIn.Contract.IContract, IDisposable
    {
        /// <summary>
        /// The name of the publisher
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Represents the description of the publisher
        /// </summary>
        string Description { get; }
        /// <summary>
        /// Gets the value that determines if the publisher was initialized
        /// </summary>
        bool IsInitialized { get; }
        /// <summary>
        /// Initializes the publisher with the specified context
        /// </summary>
        /// <param name="servicePort">
        /// Service port for this agent
        /// </param>
        /// <param name="loggerFactory">
        /// The logger factory that can generate logger provider
        /// </param>
        void Initialize(int servicePort, ILoggerFactory loggerFactory);
        /// <summary>
        /// Publish the agent with the information provided
        /// </summary>
        /// <param name="info">
        /// The basic information to publish an agent to the configured repository
        /// </param>
        void PublishAgent(AgentInfo info);
        /// <summary>
        /// Unpublishes the agent
        /// </summary>
        /// <param name="info">
        /// The basic agent information used when shutting down
        /// </param>
        void UnpublishAgent(AgentInfo info);
    }
}
