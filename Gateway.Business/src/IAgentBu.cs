using System;

namespace Gateway.Business
{
    /// <summary>
    /// Bu wrapper around an agent.
    /// </summary>
    public interface IAgentBu
    {
        /// <summary>
        /// Id of the <see cref="IAgentBu"/>.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Root url of the <see cref="IAgentBu"/>.
        /// </summary>
        Uri RootUrl { get; set; }

        /// <summary>
        /// Version of the <see cref="IAgentBu"/>.
        /// </summary>
        Version Version { get; }

        /// <summary>
        /// Name of the <see cref="IAgentBu"/>.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Defines whether the <see cref="IAgentBu"/> is up or not.
        /// </summary>
        bool IsUp { get; set; }

        /// <summary>
        /// Publishes the service.
        /// </summary>
        void Publish();

        /// <summary>
        /// Unpublishes the service.
        /// </summary>
        void Unpublish();

        /// <summary>
        /// Saves the <see cref="IAgentBu"/>.
        /// </summary>
        void Save();

        /// <summary>
        /// Deletes the <see cref="IAgentBu"/>.
        /// </summary>
        void Delete();

        /// <summary>
        /// Executes the <see cref="IAgentBu"/>.
        /// </summary>
        /// <param name="parameters">The agent parameters.</param>
        /// <param name="workflowInstanceKey">The key identifying a specific request to the <see cref="IAgentBu"/>.</param>
        void Execute(string parameters, string workflowInstanceKey);

        /// <summary>
        /// Cancels a work request for the <see cref="IAgentBu"/>.
        /// </summary>
        /// <param name="parameters">The <see cref="IAgentBu"/> parameters.</param>
        /// <param name="workflowInstanceKey">The key identifying a specific request to the <see cref="IAgentBu"/>.</param>
        void Cancel(string parameters, string workflowInstanceKey);

        /// <summary>
        /// Deliver a notification to a running work request for the <see cref="IAgentBu"/>.
        /// </summary>
        /// <param name="eventName">The name of the event to notify.</param>
        /// <param name="parameters">The <see cref="IAgentBu"/> parameters.</param>
        /// <param name="workflowInstanceKey">The key identifying a specific request to the <see cref="IAgentBu"/>.</param>
        void Notify(string eventName, string parameters, string workflowInstanceKey);
    }
}
