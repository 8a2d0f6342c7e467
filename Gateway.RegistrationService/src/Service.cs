/*
 * Serves agent registration requests through ServiceStack: fetch one agent by id, list all, set
 * the up flag, register or re-register, and delete. Every handler works through the IAgentService
 * resolved in Initialize. That service hands back IAgentBu business objects, which save, publish,
 * unpublish and delete themselves. Outgoing agents are copied into Agent DTOs by CreateAgent.
 * Apart from Get(AgentId), each handler logs a failure's message at info level and rethrows, so
 * the framework still receives the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gateway.Business;
using Gateway.DependencyInjection;
using Gateway.RegistrationService.Model;
using ProjectBase.Logging;
using ServiceStack.ServiceInterface;
using ILogger=ProjectBase.Tools.Logging.Wrapper.ILogger;

namespace Gateway.RegistrationService
{
    public class Service : ServiceStack.ServiceInterface.Service
    {
        #region Constructors

        public Service()
        {
            // Without a container no agent service can be resolved, so construction fails here
            // instead of leaving _agentService null for later requests.
            var container = TryResolve<IContainer>();
            if (container == null)
            {
                throw new InvalidOperationException("Could not resolve the Container.");
            }
            this.Initialize(container);
        }

        public Service(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            this.Initialize(container);
        }

        #endregion

        #region shared context

        private IContainer _container;
        private IAgentService _agentService;
        private ILogger _logger;

        #endregion

        /// <summary>
        /// An unknown id raises ArgumentException, and unlike the other handlers this one does not
        /// log it.
        /// </summary>
        public Agent Get(AgentId agentId)
        {
            IAgentBu agentBu;
            if (!_agentService.TryGetAgentById(agentId.Id, out agentBu))
            {
                throw new ArgumentException("No agent could be found with the provided parameter.");
            }
            return CreateAgent(agentBu);
        }

        public List<Agent> Get(Agents request)
        {
            try
            {
                // Each business object is mapped through CreateAgent, so a failure while mapping
                // is logged and rethrown like a failure while fetching.
                return _agentService.GetAll().Select(CreateAgent).ToList();
            }
            catch(Exception e)
            {
                _logger.LogInfoFormat("Agent listing request failed: {0}.", e.Message);
                throw;
            }
        }

        public UpdateAgentResponse Post(UpdateAgentRequest request)
        {
            try
            {
                IAgentBu agentBu;
                if (!_agentService.TryGetAgentById(request.Id, out agentBu))
                {
                    throw new ArgumentException("No agent could be found with the provided parameter.");
                }
                // Only IsUp is copied from the request before the save.
                agentBu.IsUp = request.IsUp;
                agentBu.Save();
                return new UpdateAgentResponse();
            }
            catch (Exception e)
            {
                _logger.LogInfoFormat("Agent listing request failed: {0}.", e.Message);
                throw;
            }            
        }

        public RegisterAgentResponse Post(RegisterAgentRequest request)
        {
            try
            {
                //Validate
                Uri rootUri;
                // Validation runs first so a malformed RootUrl creates or changes nothing; a
                // relative value such as "agents/a" fails the Absolute check.
                if (!Uri.TryCreate(request.RootUrl, UriKind.Absolute, out rootUri))
                {
                    throw new ArgumentException("The provided RootUrl is not an absolute Uri.");
                }

                //Register Agent
                IAgentBu agentBu;
                // Registration is keyed by name, so repeating it reuses the stored agent and
                // returns the same Id; request.Version is used only when the agent is created.
                if (!_agentService.TryGetAgentByName(request.Name, out agentBu))
                {
                    agentBu = _agentService.Create(request.Name, request.Version, rootUri);
                    agentBu.Save();
                }
                // RootUrl values are compared as strings; a changed URL unpublishes the agent
                // before the new URL is stored, and it is published again below.
                if (agentBu.RootUrl.ToString() != rootUri.ToString())
                {
                    agentBu.Unpublish();
                    agentBu.RootUrl = rootUri;
                    agentBu.Save();
                }
                // Registering marks the agent up, but it is saved only when the flag actually
                // changes.
                if (!agentBu.IsUp)
                {
                    agentBu.IsUp = true;
                    agentBu.Save();
                }

                //Publish
                agentBu.Publish();

                //Return Response
                RegisterAgentResponse response = new RegisterAgentResponse();
                // The Id belongs to either the reused or the newly created agent.
                response.Id = agentBu.Id;
                return response;
            }
            catch (Exception e)
            {
                _logger.LogInfoFormat("Agent creation request failed: {0}.", e.Message);
                throw;
            }
        }

        public DeleteAgentResponse Delete(DeleteAgentRequest request)
        {
            try
            {
                IAgentBu agentBu;
                if (!_agentService.TryGetAgentById(request.Id, out agentBu))
                {
                    throw new ArgumentException("No agent could be found with the provided parameter.");
                }
                // The business object deletes itself, and the empty response only signals success.
                agentBu.Delete();
                return new DeleteAgentResponse();
            }
            catch(Exception e)
            {
                _logger.LogInfoFormat("Agent deletion request failed: {0}.", e.Message);
                throw;
            }
        }


        #region Private Helpers

        /// <summary>
        /// RootUrl and Version are turned into strings for the DTO, so both must be non-null on the
        /// business object.
        /// </summary>
        private static Agent CreateAgent(IAgentBu agentBu)
        {
            Agent agent = new Agent();
            agent.RootUrl = agentBu.RootUrl.ToString();
            agent.Name = agentBu.Name;
            agent.Id = agentBu.Id;
            agent.Version = agentBu.Version.ToString();
            agent.IsUp = agentBu.IsUp;
            return agent;
        }

        private void Initialize(IContainer container)
        {
            _container = container;
            // A null result from Resolve is treated as a misconfigured container.
            _agentService = _container.Resolve<IAgentService>();
            if (_agentService == null)
            {
                throw new InvalidOperationException("Could not resolve the agent service. Make sure that the container is properly configured.");

            }
            // The logger is keyed by the runtime type, so a subclass logs under its own type.
            this._logger = LoggerHelper.LoggerFactory.GetLogger(this.GetType());
        }

        #endregion
    }
}
