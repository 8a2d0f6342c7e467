using System;
using System.Collections.Generic;

namespace Gateway.Business
{
    /// <summary>
    /// Interface for a service for discovering agents on the network.
    /// </summary>
    public interface IAgentService : IDisposable
    {
        /// <summary>
        /// Creates a new <see cref="IAgentBu"/>.
        /// </summary>
        /// <param name="name">Name of the <see cref="IAgentBu"/>.</param>
        /// <param name="version">Version of the <see cref="IAgentBu"/>.</param>
        /// <param name="rootUrl">The root url end point of the <see cref="IAgentBu"/>.</param>
        /// <returns><see cref="IAgentBu"/> business unit wrapper around the agent.</returns>
        IAgentBu Create(string name, string version, Uri rootUrl);

        /// <summary>
        /// Gets all the existing <see cref="Gateway.Core.Agent"/>s.
        /// </summary>
        /// <returns>An enumerable containing existing <see cref="IAgentBu"/>s.</returns>
        IEnumerable<IAgentBu> GetAll();

        /// <summary>
        /// Try to get an existing <see cref="IAgentBu"/> from its id.
        /// </summary>
        /// <param name="id">Id of the <see cref="IAgentBu"/> we are looking for.</param>
        /// <param name="agent">Output <see cref="IAgentBu"/>.</param>
        /// <returns>True if the <see cref="IAgentBu"/> is found. False otherwise.</returns>
        bool TryGetAgentById(Guid id, out IAgentBu agent);

        /// <summary>
        /// Try to get an existing <see cref="IAgentBu"/> from its name.
        /// </summary>
        /// <param name="agentName">Name of the <see cref="IAgentBu"/> we are looking for; case insensitive.</param>
        /// <param name="agent">Output <see cref="IAgentBu"/>.</param>
        /// <returns>True if the <see cref="IAgentBu"/> is found. False otherwise.</returns>
        bool TryGetAgentByName(string agentName, out IAgentBu agent);

        /// <summary>
        /// Try to get an existing <see cref="IAgentBu"/> from its name and its root url.
        /// </summary>
        /// <param name="agentName">Name of the <see cref="IAgentBu"/> we are looking for; case insensitive.</param>
        /// <param name="rootUrl">Root Url of the <see cref="IAgentBu"/> we are looking for; case insensitive.</param>
        /// <param name="agent">Output <see cref="IAgentBu"/>.</param>
        /// <returns>True if the <see cref="IAgentBu"/> is found. False otherwise.</returns>
        bool TryGetAgent(string agentName, Uri rootUrl, out IAgentBu agent);
    }
}
