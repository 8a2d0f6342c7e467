using System;
using System.Collections.Generic;
using System.Linq;
using Gateway.Core;

namespace Gateway.Data
{
    /// <summary>
    /// Repository that gives access to the Agent entity store by providing EventHandler methods for the interaction with the Agent entity store.
    /// </summary>
    /// <seealso cref="Gateway.Data.Repository&lt;Gateway.Core.Agent&gt;" />
    /// <seealso cref="Gateway.Data.IAgentRepository" />
    internal class AgentRepository : Repository<Agent>, IAgentRepository
    {
        #region Constructors & Destructors
        
        /// <summary>
        /// Initializes a new instance of the <see cref="AgentRepository"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public AgentRepository(GatewayContext context)
            : base(context)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Provides all agents with the given agent name.
        /// </summary>
        /// <param name="agentName">Name of the agent.</param>
        /// <returns>
        /// An enumerable of all agents with the given agent name.
        /// </returns>
        public IEnumerable<Agent> GetAgents(string agentName)
        {
            // Names are not unique here, so this can return several agents or none; the result is
            // never null.
            return Query(agent => agent.Name == agentName);
        }

        /// <summary>
        /// Tries to retrieve agent given by the agent name and root url. If such agent is not contained in the storage NULL will be returned.
        /// </summary>
        /// <param name="agentName">Name of the agent.</param>
        /// <param name="rootUrl">Root url of the agent.</param>
        /// <param name="agent">Agent.</param>
        /// <returns>Returns true if agent was found otherwise false.</returns>
        public bool TryGetAgent(string agentName, string rootUrl, out Agent agent)
        {

            // Name plus root url may still match more than one row; only the first returned is
            // used, and no order is applied, so which one comes back is not fixed.
            agent = Query(a => a.Name == agentName && a.RootUrl == rootUrl).FirstOrDefault();
            // A null agent means no match; the out value is null whenever this returns false.
            return agent != null;
        }

        /// <summary>
        /// Tries to retrieve agent given by the id. If such agent is not contained in the storage NULL will be returned.
        /// </summary>
        /// <param name="id">Unique identifier of the agent.</param>
        /// <param name="agent">Agent.</param>
        /// <returns><c>true</c> if agent was found otherwise <c>false</c>.</returns>
        public bool TryGetAgent(Guid id, out Agent agent)
        {
            // The id is expected to be unique, so at most one row should match.
            agent = Query(a => a.ID == id).FirstOrDefault();

            return agent != null;
        }

        /// <summary>
        /// Deletes the agent from the entity store by the agent unique identifier.
        /// </summary>
        /// <param name="id">The agent unique identifier.</param>
        public void Delete(Guid id)
        {
            // Deleting by id first loads the agent, costing one query before the delete.
            Agent agent;

            // if agent not found then do nothing silently
            if (TryGetAgent(id, out agent))
            {
                // The entity loaded above is passed to the base Delete overload; an unknown id
                // never throws.
                Delete(agent);
            }
        }

        #endregion

    }
}
