using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gateway.Core;
using Gateway.Data;
using Gateway.WorkflowService;

namespace Gateway.Business
{
    /// <summary>
    /// Represents the service for discovering agents on the network.
    /// </summary>
    public class AgentService : IAgentService
    {
        private readonly IUnitOfWorkFactory _unitOfWorkFactory;
        private readonly IPublisherService _publisherService;
        private readonly IWorkflowService _workflowService;
        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="AgentService"/> class.
        /// </summary>
        /// <param name="unitOfWorkFactory"><see cref="IUnitOfWorkFactory"/> instance.</param>
        /// <param name="publisherService"><see cref="IPublisherService"/> for publishing agent.</param>
        /// <param name="publishExistingAgents">True means that the existing agents will be re-publish on construction. False otherwise.</param>
        public AgentService(IUnitOfWorkFactory unitOfWorkFactory, IPublisherService publisherService, IWorkflowService workflowService, bool publishExistingAgents = true)
        {
            if (unitOfWorkFactory == null)
                throw new ArgumentNullException("unitOfWorkFactory");

            if (publisherService == null)
                throw new ArgumentNullException("publisherService");

            if (workflowService == null)
                throw new ArgumentNullException("workflowService");

            _unitOfWorkFactory = unitOfWorkFactory;
            _publisherService = publisherService;
            _workflowService = workflowService;
            // Runs once at construction, so every stored agent is re-announced or withdrawn before
            // this service hands out any agent.
            ResetAgentPublication(publishExistingAgents);
        }

        /// <summary>
        /// Creates a new <see cref="Agent"/>.
        /// </summary>
        /// <param name="name">Name of the <see cref="Agent"/>.</param>
        /// <param name="version">Version of the <see cref="Agent"/>.</param>
        /// <param name="rootUrl">The root url end point of the <see cref="Agent"/>.</param>
        /// <returns><see cref="IAgentBu"/> business unit wrapper around the agent.</returns>
        public IAgentBu Create(string name, string version, Uri rootUrl)
        {
            // The agent is saved as soon as it is created but is not published here; callers
            // publish it through the returned wrapper.
            Agent a = Agent.Create(name, version, rootUrl);
            // This overload receives true, unlike the read-only lookups below, which pass false.
            using (IUnitOfWork uow = _unitOfWorkFactory.Create(true))
                uow.AgentRepository.Save(a);
            return new AgentBu(a, _unitOfWorkFactory, _publisherService, _workflowService);
        }

        /// <summary>
        /// Gets all the existing <see cref="Agent"/>s.
        /// </summary>
        /// <returns>An enumerable containing existing <see cref="IAgentBu"/>s.</returns>
        public IEnumerable<IAgentBu> GetAll()
        {
            using (IUnitOfWork uow = _unitOfWorkFactory.Create(false))
                return uow.AgentRepository.GetAll().Select(a => new AgentBu(a, _unitOfWorkFactory, _publisherService, _workflowService));
        }

        /// <summary>
        /// Try to get an existing <see cref="IAgentBu"/> from its id.
        /// </summary>
        /// <param name="id">Id of the <see cref="IAgentBu"/> we are looking for.</param>
        /// <param name="agent">Output <see cref="IAgentBu"/>.</param>
        /// <returns>True if the <see cref="IAgentBu"/> is found. False otherwise.</returns>
        public bool TryGetAgentById(Guid id, out IAgentBu agent)
        {
            agent = null;
            // A read-only unit of work is enough because the lookup only reads.
            using (IUnitOfWork uow = _unitOfWorkFactory.Create(false))
            {
                Agent a;
                if (!uow.AgentRepository.TryGetAgent(id, out a))
                    return false;
                agent = new AgentBu(a, _unitOfWorkFactory, _publisherService, _workflowService);
                return true;
            }
        }

        /// <summary>
        /// Try to get an existing <see cref="IAgentBu"/> from its name.
        /// </summary>
        /// <param name="agentName">Name of the <see cref="IAgentBu"/> we are looking for; case insensitive.</param>
        /// <param name="agent">Output <see cref="IAgentBu"/>.</param>
        /// <returns>True if the <see cref="IAgentBu"/> is found. False otherwise.</returns>
        public bool TryGetAgentByName(string agentName, out IAgentBu agent)
        {
            agent = null;
            IEnumerable<Agent> agentList;
            using (IUnitOfWork uow = _unitOfWorkFactory.Create(false))
                agentList = uow.AgentRepository.GetAgents(agentName);

            // Only the first match is used when several agents share the name, so callers cannot
            // rely on which duplicate they get.
            Agent result = agentList.FirstOrDefault();
            if (result == null)
                return false;

            agent = new AgentBu(result, _unitOfWorkFactory, _publisherService, _workflowService);
            return true;
        }

        /// <summary>
        /// Try to get an existing <see cref="IAgentBu"/> from its name and its root url.
        /// </summary>
        /// <param name="agentName">Name of the <see cref="IAgentBu"/> we are looking for; case insensitive.</param>
        /// <param name="rootUrl">Root Url of the <see cref="IAgentBu"/> we are looking for; case insensitive.</param>
        /// <param name="agent">Output <see cref="IAgentBu"/>.</param>
        /// <returns>True if the <see cref="IAgentBu"/> is found. False otherwise.</returns>
        public bool TryGetAgent(string agentName, Uri rootUrl, out IAgentBu agent)
        {
            agent = null;
            using (IUnitOfWork uow = _unitOfWorkFactory.Create(false))
            {
                Agent result;
                // The URL is compared in its string form, so it must be formatted the same way as
                // RootUrl was when the agent was stored.
                if (!uow.AgentRepository.TryGetAgent(agentName, rootUrl.ToString(), out result))
                    return false;

                agent = new AgentBu(result, _unitOfWorkFactory, _publisherService, _workflowService);
                return true;
            }
        }

        /// <summary>
        /// Disposes the publisher service.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls are ignored, so the shared publisher service is disposed at most
            // once.
            if (_disposed)
                return;

            if (_publisherService != null)
                _publisherService.Dispose();

            _disposed = true;
        }

        /// <summary>
        /// Brings every stored agent's publication state into line with the flag. With false, every
        /// agent is unpublished, including those that are up.
        /// </summary>
        private void ResetAgentPublication(bool publishExistingAgent)
        {
            // Agents are handled concurrently, so Publish and Unpublish on the publisher service
            // may run on several threads at once. PublisherService guards plug-in initialization
            // with a lock for this reason.
            Parallel.ForEach(GetAll(), a =>
            {
                // An agent that is down is always unpublished, even when re-publishing was
                // requested.
                if (publishExistingAgent && a.IsUp)
                    a.Publish();
                else
                    a.Unpublish();
            });
        }
    }
}
