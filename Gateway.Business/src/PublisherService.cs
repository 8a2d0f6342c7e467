/*
 * Announces agents to, and withdraws them from, every IPublisherView plugin the repository
 * resolves. Publish and Unpublish follow the same path: resolve the publishers, build a status URL
 * from the status root and the agent id, wrap the agent in an AgentInfo, then initialize each
 * publisher on first use before calling it. Publishers are resolved again on each call rather than
 * cached. The constructor only logs a warning when no publisher is registered, so with an empty
 * set Publish and Unpublish call nothing.
 */
using System;
using System.Linq;
using System.Text;
using Gateway.Core;
using Gateway.Plugin.Common.HostViews;
using Gateway.Plugin.Common.ViewAdapters;
using Gateway.Plugin.Configuration;
using Gateway.Publication.HostViews;
using ProjectBase.Logging;
using ProjectBase.Tools.Logging.Wrapper;

namespace Gateway.Business
{
    /// <summary>
    /// Represents a class to manage create, update or delete publications.
    /// </summary>
    public class PublisherService : IPublisherService
    {
        private static readonly ILogger Logger = LoggerHelper.GetLogger(typeof(PublisherService));
        private readonly IPluginRepository _pluginRepository;
        private readonly string _rootUrl;
        /// <summary>
        /// The constructor checks this for null only; if it is relative, every Publish or Unpublish
        /// call throws InvalidOperationException.
        /// </summary>
        private readonly Uri _agentStatusRootUri;
        private readonly ILoggerFactoryView _loggerFactoryView;
        private readonly int _publicationPort;
        /// <summary>
        /// A single lock shared by all publishers of this instance, so publisher initializations
        /// run one at a time.
        /// </summary>
        private readonly object _lock;

        /// <summary>
        /// Initializes a new instance of the <see cref="PublisherService"/> class.
        /// </summary>
        /// <param name="rootUrl">Root Endpoint of the <see cref="IAgentBu"/>.</param>
        /// <param name="agentStatusRootUrl">Url of the status service of the in the owner host (i.e. Gateway.Host).</param>
        /// <param name="publicationPort"><see cref="IAgentBu"/> publication port.</param>
        /// <param name="pluginRepository"><see cref="IPluginRepository"/> instance.</param>
        public PublisherService(Uri rootUrl, Uri agentStatusRootUrl, int publicationPort, IPluginRepository pluginRepository)
        {
            if (rootUrl == null)
                throw new ArgumentNullException("rootUrl");
            if (agentStatusRootUrl == null)
                throw new ArgumentNullException("agentStatusRootUrl");
            if (pluginRepository == null)
                throw new ArgumentNullException("pluginRepository");

            _lock = new object();
            _publicationPort = publicationPort;
            // Stored as a string and passed unchanged as JobRootEndpoint for every agent, so all
            // agents share the same job endpoint.
            _rootUrl = rootUrl.ToString();
            _agentStatusRootUri = agentStatusRootUrl;
            _pluginRepository = pluginRepository;
            _loggerFactoryView = new LoggerFactoryAdapter(LoggerHelper.LoggerFactory);

            var publishers = _pluginRepository
                .ResolveAll<IPublisherView>();
            // Reuses the result when the repository already returned an array; otherwise copies
            // the sequence once so that Any does not enumerate the resolution again.
            var enumerable = publishers as IPublisherView[] ?? publishers.ToArray();
            if (publishers == null || !enumerable.Any())
            {
                Logger.LogWarn("Could not find a publisher: there is no publisher registered." + Environment.NewLine +
                               " Publisher add-in should be located in the add-in directory (See config file).");
            }
        }

        #region Publish

        /// <summary>
        /// Publish a service.
        /// </summary>
        /// <param name="agent">Agent to publish.</param>
        public void Publish(Agent agent)
        {
            var publishers = _pluginRepository.ResolveAll<IPublisherView>();
            var enumerable = publishers as IPublisherView[] ?? publishers.ToArray();
            Uri statusUri;
            // The status URL is built before any publisher is touched, so a bad root URL means no
            // publisher is called at all.
            if (!TryGenerateStatusUrl(_agentStatusRootUri, agent.ID, out statusUri))
            {
                throw new InvalidOperationException("Could not generate status Uri.");
            }
            // One AgentInfo instance is handed to every publisher in this call.
            var agentInfo = AgentInfo.Create(_rootUrl, statusUri.ToString(), agent);
            foreach (var publisher in enumerable)
            {
                // Calling this before each use means a publisher gets initialized on its first
                // call, whether that is a Publish or an Unpublish.
                InitializePublisher(publisher);
                publisher.PublishAgent(agentInfo);
            }
        }

        /// <summary>
        /// Read-only snapshot of an agent for publishers; the setters are private, so only Create
        /// fills it.
        /// </summary>
        private class AgentInfo : IAgentInfo
        {
            public static AgentInfo Create(string rootUrl, string statusUrl, Agent agent)
            {
                // Uuid uses the "D" format, 32 hex digits in hyphenated groups, while SessionId
                // and SerialNumber are always empty.
                return new AgentInfo
                {
                    JobRootEndpoint = rootUrl, 
                    StatusUrl = statusUrl,
                    AgentName = agent.Name,
                    AgentVersion = agent.Version,
                    Uuid = agent.ID.ToString("D"),
                    SessionId = string.Empty,
                    SerialNumber = string.Empty
                };
            }

            /// <summary>
            /// Produces a bracketed, comma-separated text such as
            /// [AgentName='a',Version='1.0',JobEndpoint='...',StatusUrl='...',SerialNumber='',SessionId='',Uuid='...'].
            /// </summary>
            public override string ToString()
            {
                var builder = new StringBuilder();
                builder.AppendFormat("[AgentName='{0}',", AgentName);
                builder.AppendFormat("Version='{0}',", AgentVersion);
                builder.AppendFormat("JobEndpoint='{0}',", JobRootEndpoint);
                builder.AppendFormat("StatusUrl='{0}',", StatusUrl);
                builder.AppendFormat("SerialNumber='{0}',", SerialNumber);
                builder.AppendFormat("SessionId='{0}',", SessionId);
                builder.AppendFormat("Uuid='{0}']", Uuid);
                return builder.ToString();
            }

            public string JobRootEndpoint { get; private set; }
            public string StatusUrl { get; private set; }
            public string AgentName { get; private set; }
            public string AgentVersion { get; private set; }
            public string Uuid { get; private set; }
            public string SessionId { get; private set; }
            public string SerialNumber { get; private set; }
        }

        #endregion Publish

        #region Unpublish

        /// <summary>
        /// Unpublish a service.
        /// </summary>
        /// <param name="agent">Agent to unpublish.</param>
        public void Unpublish(Agent agent)
        {
            var publishers = _pluginRepository.ResolveAll<IPublisherView>();
            // Only a null result throws here; an empty set passes the check and unpublishes
            // nothing.
            if (publishers == null)
            {
                throw new InvalidOperationException("Could not publish: there is no publisher registered. Please check that at least one publisher add-in in the add-in folder.");
            }
            Uri statusUri;
            if (!TryGenerateStatusUrl(this._agentStatusRootUri, agent.ID, out statusUri))
            {
                throw new InvalidOperationException("Could not generate status Uri.");
            }
            // Built exactly as in Publish, so each publisher receives the same identity fields
            // when withdrawing the agent.
            IAgentInfo agentInfo= AgentInfo.Create(_rootUrl, statusUri.ToString(), agent);
            foreach (var publisher in publishers)
            {
                InitializePublisher(publisher);
                publisher.UnpublishAgent(agentInfo);
            }
        }

        #endregion

        /// <summary>
        /// Disposes the service.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// The unlocked check skips the lock once a publisher is ready, and the second check inside
        /// the lock stops two threads from both calling Initialize on the same publisher.
        /// </summary>
        private void InitializePublisher(IPublisherView publisher)
        {
            if (!publisher.IsInitialized)
            {
                // Only one thread can initialize the publisher.
                lock (_lock)
                {
                    // Always check again, another thread might have finished the initialization by the time the lock was avalaible for this thread.
                    if (!publisher.IsInitialized)
                        publisher.Initialize(_publicationPort, _loggerFactoryView);
                }
            }
        }

        private bool TryGenerateStatusUrl(Uri statusRootUri, Guid agentGuid, out Uri statusUri)
        {
            statusUri = null;
            if (statusRootUri == null || !statusRootUri.IsAbsoluteUri)
                return false;

            // Trailing slashes and backslashes are stripped so that appending "/" never produces a
            // double separator.
            var root = statusRootUri.ToString()
                .TrimEnd(new[] {'/', '\\'});

            // string.Format writes the Guid in its default hyphenated "D" format, the same form
            // AgentInfo uses for Uuid.
            return Uri.TryCreate(string.Format("{0}/{1}", root, agentGuid), UriKind.Absolute, out statusUri);
        }
    }
}
