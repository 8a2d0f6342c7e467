/*
 * Agent lookups beyond the generic repository: by name, by name plus root URL, or by id with
 * try-pattern results, and deletion by id.
 */
using System;
using System.Collections.Generic;
using Gateway.Core;
using ProjectBase.Data.EntityFramework.Repository;

namespace Gateway.Data
{
    public interface IAgentRepository : IRepository<Agent>
    {
        IEnumerable<Agent> GetAgents( string agentName );
        bool TryGetAgent( string agentName, string rootUrl, out Agent agent );
        bool TryGetAgent(Guid id, out Agent agent);
        void Delete( Guid id );
    }
}
