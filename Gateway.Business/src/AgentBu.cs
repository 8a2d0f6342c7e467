using System;
using Gateway.Core;
using Gateway.Data;
using Gateway.WorkflowService;
using ProjectBase.Logging;
using ProjectBase.Notification;
using ProjectBase.Tools.Logging.Wrapper;

namespace Gateway.Business
{
    /// <summary>
    /// Business unit wrapper around a <see cref="Agent"/>.
    /// </summary>
    public class AgentBu : IAgentBu
    {
        /// <summary>
        /// One logger is shared by all wrappers, because a wrapper is created for each lookup.
        /// </summary>
        private static readonly ILogger Logger = LoggerHelper.LoggerFactory.GetLogger(typeof(AgentBu));
        private readonly Agent _agent;
        private readonly IUnitOfWorkFactory _unitOfWorkFactory;
        private readonly IPublisherService _publisherService;
        private readonly IWorkflowService _workflowService;

        /// <summary>
        /// Initializes a new instance of the <see cref="AgentBu"/> class.
        /// </summary>
        /// <param name="agent"><see cref="Agent"/> to manipulate.</param>
        /// <param name="unitOfWorkFactory"><see cref="IUnitOfWorkFactory"/> instance.</param>
        /// <param name="publisherService"><see cref="IPublisherService"/> for publishing agent.</param>
        public AgentBu(Agent agent, IUnitOfWorkFactory unitOfWorkFactory, IPublisherService publisherService, IWorkflowService workflowService)
        {
            if (agent == null)
                throw new ArgumentNullException("agent");

            if (unitOfWorkFactory == null)
                throw new ArgumentNullException("unitOfWorkFactory");

            if (publisherService == null)
                throw new ArgumentNullException("publisherService");

            if (workflowService == null)
                throw new ArgumentNullException("workflowService");

            _agent = agent;
            _unitOfWorkFactory = unitOfWorkFactory;
            _publisherService = publisherService;
            _workflowService = workflowService;
        }

        #region Properties
        /// <summary>
        /// Defines whether the <see cref="Agent"/> is up or not.
        /// </summary>
        public bool IsUp
        {
            get { return _agent.IsUp; }
            set
            {
                // Setting the current value does nothing, so no save and no unpublish are
                // repeated.
                if (value == _agent.IsUp)
                    return;

                // The new state is stored before the publication changes, so the database records
                // the agent as offline even if unpublishing then throws.
                _agent.IsUp = value;

                using (IUnitOfWork uow = _unitOfWorkFactory.Create())
                {
                    uow.AgentRepository.Save(_agent);
                    uow.Commit();
                }

                // Going up does not publish the agent again; the caller must call Publish.
                if (value == false)
                    Unpublish(); // Unpublish the service if the agent is offline.
            }
        }

        /// <summary>
        /// Id of the <see cref="IAgentBu"/>.
        /// </summary>
        public Guid Id { get { return _agent.ID; } }

        /// <summary>
        /// Root url of the <see cref="Agent"/>.
        /// </summary>
        /// <remarks>Url to use for listening job request from a work broker.</remarks>
        public Uri RootUrl
        {
            // A new Uri is parsed from the stored string on every read; a malformed stored value
            // throws here.
            get { return new Uri(_agent.RootUrl); }
            set { _agent.RootUrl = value.ToString(); }
        }

        /// <summary>
        /// Version of the <see cref="Agent"/>.
        /// </summary>
        public Version Version
        {
            // Version.Parse needs at least major.minor, for example "1.2"; a stored value such as
            // "1" throws on read.
            get { return Version.Parse(_agent.Version); }
            set { _agent.Version = value.ToString(); }
        }

        /// <summary>
        /// Name of the <see cref="Agent"/>.
        /// </summary>
        public string Name { get { return _agent.Name; } }
        #endregion

        #region Methods
        /// <summary>
        /// Publishes the service.
        /// </summary>
        public void Publish()
        {
            // The flag is set and saved only after every publisher has accepted the agent, so a
            // publisher failure leaves IsPublished unchanged.
            _publisherService.Publish(_agent);
            _agent.IsPublished = true;
            using (IUnitOfWork uow = _unitOfWorkFactory.Create())
            {
                uow.AgentRepository.Save(_agent);
                uow.Commit();
            }
        }

        /// <summary>
        /// Unpublishes the service.
        /// </summary>
        public void Unpublish()
        {
            // The flag is cleared only after every publisher has withdrawn the agent.
            _publisherService.Unpublish(_agent);
            _agent.IsPublished = false;
            using (IUnitOfWork uow = _unitOfWorkFactory.Create())
            {
                uow.AgentRepository.Save(_agent);
                uow.Commit();
            }
        }

        /// <summary>
        /// Saves the <see cref="IAgentBu"/>.
        /// </summary>
        public void Save()
        {
            using (IUnitOfWork uow = _unitOfWorkFactory.Create())
            {
                uow.AgentRepository.Save(_agent);
                uow.Commit();
            }
        }

        /// <summary>
        /// Deletes the <see cref="IAgentBu"/>.
        /// </summary>
        public void Delete()
        {
            _publisherService.Unpublish(_agent);    // Before deleting an agent, the service must be unpublished (i.e. the agent will not be referenced on the network anymore).
            using (IUnitOfWork uow = _unitOfWorkFactory.Create())
            {
                uow.AgentRepository.Delete(_agent);
                uow.Commit();
            }
        }

        #region Execute
        /// <summary>
        /// Executes the <see cref="Agent"/>.
        /// </summary>
        /// <param name="parameters">The agent parameters.</param>
        /// <param name="workflowInstanceKey">The key identifying a specific request to the <see cref="Agent"/>.</param>
        public void Execute(string parameters, string workflowInstanceKey)
        {
            // A new client is created and disposed for each request, using the current RootUrl.
            using (IWorkflowClient client = _workflowService.CreateClient(RootUrl))
            {
                // The parameters are logged only at debug level; at other levels only the URL and
                // instance key are logged.
                if (Logger.IsDebugEnabled)
                    Logger.LogDebugFormat(
                        "Sending execute request to agent '{0}' using instance key '{1}'. Parameters = '{2}'...",
                        RootUrl, workflowInstanceKey, parameters);
                else
                    Logger.LogInfoFormat("Sending execute request to agent '{0}' using instance key '{1}'....",
                                         RootUrl, workflowInstanceKey);

                client.Execute(parameters, workflowInstanceKey);

                Logger.LogInfoFormat("Successfully sent execute request to agent '{0}' using instance key '{1}'.",
                                     RootUrl, workflowInstanceKey);
            }
        }
        #endregion

        #region Cancel
        /// <summary>
        /// Cancels a work request for the <see cref="Agent"/>.
        /// </summary>
        /// <param name="parameters">The <see cref="Agent"/> parameters.</param>
        /// <param name="workflowInstanceKey">The key identifying a specific request to the <see cref="Agent"/>.</param>
        public void Cancel(string parameters, string workflowInstanceKey)
        {
            using (IWorkflowClient client = _workflowService.CreateClient(RootUrl))
            {
                Logger.LogInfoFormat("Sending cancel request to agent '{0}' using instance key '{1}'. Parameters = '{2}'...",
                    RootUrl, workflowInstanceKey, parameters);
                client.Cancel(parameters, workflowInstanceKey);
                Logger.LogInfoFormat("Successfully sent cancel request to agent '{0}' using instance key '{1}'.", RootUrl, workflowInstanceKey);
            }
        }
        #endregion

        #region Notify
        /// <summary>
        /// Deliver a notification to a running work request for the <see cref="Agent"/>.
        /// </summary>
        /// <param name="eventName">The name of the event to notify.</param>
        /// <param name="parameters">The <see cref="Agent"/> parameters.</param>
        /// <param name="workflowInstanceKey">The key identifying a specific request to the <see cref="Agent"/>.</param>
        public void Notify(string eventName, string parameters, string workflowInstanceKey)
        {
            using (IWorkflowClient client = _workflowService.CreateClient(RootUrl))
            {
                Logger.LogInfoFormat("Sending notify request to agent '{0}' using instance key '{1}'. Parameters = '{2}'...",
                    RootUrl, workflowInstanceKey, parameters);

                // A notification is delivered as a resume of the workflow instance, with the event
                // name passed last.
                client.Resume(parameters, workflowInstanceKey, eventName);

                Logger.LogInfoFormat("Successfully sent notify request to agent '{0}' using instance key '{1}'.", RootUrl, workflowInstanceKey);
            }
        }
        #endregion

        #endregion
    }
}
