using System;
using System.AddIn.Pipeline;
using Gateway.Publication.Contracts;
using Gateway.Publication.HostViews;

namespace Gateway.Publication.HostAdapters
{
    /// <summary>
    /// Maps the plug-in's IPublisher contract onto the host's IPublisherView; the pipeline builds
    /// it by calling the constructor with the contract.
    /// </summary>
    [HostAdapter]
    public class ContractToViewPublisher : IPublisherView, IDisposable
    {
        private readonly IPublisher _contract;
        private readonly ContractHandle _handle;
        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContractToViewPublisher"/> class.
        /// </summary>
        /// <param name="contract">The data contract.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="contract"/> is <c>null</c>.</exception>
        public ContractToViewPublisher(IPublisher contract)
        {
            if (contract == null)
            {
                throw new ArgumentNullException("contract");
            }

            _contract = contract;
            // The ContractHandle keeps the plug-in's remote contract alive for as long as this
            // adapter exists; it is released only in Dispose.
            _handle = new ContractHandle(_contract);
        }

        /// <summary>
        /// Gets the name of the plugin.
        /// </summary>
        /// <value>
        /// The name of the plugin.
        /// </value>
        public string Name
        {
            // Each read goes across to the plug-in; nothing is cached, so reads still go to the
            // plug-in after disposal, where they may fail.
            get { return _contract.Name; }
        }

        /// <summary>
        /// Gets the description of the plugin.
        /// </summary>
        /// <value>
        /// The description of the plugin.
        /// </value>
        public string Description
        {
            get { return _contract.Description; }
        }

        /// <summary>
        /// Gets a value indicating whether the plugin has been initialized.
        /// </summary>
        /// <value>
        ///     <c>true</c> if initialized; otherwise, <c>false</c>.
        /// </value>
        public bool IsInitialized
        {
            get { return _contract.IsInitialized; }
        }

        /// <summary>
        /// Initializes the plugin with specific values required by the plugin to function.
        /// </summary>
        /// <param name="servicePort">The service port.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        /// <exception cref="System.ObjectDisposedException">Thrown if the instance is already disposed.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="loggerFactory" /> is <c>null</c>.</exception>
        public void Initialize(int servicePort, Gateway.Plugin.Common.HostViews.ILoggerFactoryView loggerFactory)
        {
            // Checked before the argument, so a disposed instance reports ObjectDisposedException
            // even when loggerFactory is null.
            ThrowIfDisposed();
            if (loggerFactory == null)
            {
                throw new ArgumentNullException("loggerFactory");
            }

            // The host's logger view cannot cross the isolation boundary as is, so it is wrapped
            // in a contract the plug-in side can call back through.
            _contract.Initialize(servicePort, Gateway.Plugin.Common.Contracts.Adapt.ToContract<Gateway.Plugin.Common.HostViews.ILoggerFactoryView, Gateway.Plugin.Common.Contracts.ILoggerFactory, Gateway.Plugin.Common.HostAdapters.ViewToContractLoggerFactory>(loggerFactory));
        }

        /// <summary>
        /// Publishes the agent with the supplied information.
        /// </summary>
        /// <param name="info">The agent information to publish.</param>
        /// <exception cref="System.ObjectDisposedException">Thrown if the instance is already disposed.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="info" /> is <c>null</c>.</exception>
        public void PublishAgent(IAgentInfo info)
        {
            ThrowIfDisposed();
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // The host's IAgentInfo is copied field by field into an AgentInfo value before it
            // crosses to the plug-in, so the plug-in never holds the host's own object. A field
            // added to IAgentInfo is not passed on unless it is added here and in UnpublishAgent.
            var agentInfo = new AgentInfo
            {
                AgentName = info.AgentName,
                AgentVersion = info.AgentVersion,
                JobRootEndpoint = info.JobRootEndpoint,
                SerialNumber = info.SerialNumber,
                SessionId = info.SessionId,
                StatusUrl = info.StatusUrl,
                Uuid = info.Uuid
            };

            _contract.PublishAgent(agentInfo);
        }

        /// <summary>
        /// Unpublishes the agent with the supplied information.
        /// </summary>
        /// <param name="info">The agent information to unpublish.</param>
        /// <exception cref="System.ObjectDisposedException">Thrown if the instance is already disposed.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="info" /> is <c>null</c>.</exception>
        public void UnpublishAgent(IAgentInfo info)
        {
            ThrowIfDisposed();
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // Built the same way as in PublishAgent, so the plug-in receives the same values for
            // the agent it is asked to withdraw.
            var agentInfo = new AgentInfo
            {
                AgentName = info.AgentName,
                AgentVersion = info.AgentVersion,
                JobRootEndpoint = info.JobRootEndpoint,
                SerialNumber = info.SerialNumber,
                SessionId = info.SessionId,
                StatusUrl = info.StatusUrl,
                Uuid = info.Uuid
            };

            _contract.UnpublishAgent(agentInfo);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // A second Dispose call returns at once, so neither the contract nor the handle is
            // released twice.
            if (_disposed)
            {
                return;
            }

            // The plug-in may live in another AppDomain that has already been unloaded; that
            // failure is ignored so the lifetime handle below is still released and the instance
            // still marked disposed.
            try
            {
                _contract.Dispose();
            }
            catch (AppDomainUnloadedException)
            {
            }

            _handle.Dispose();
            // Set only after both releases, so if the handle's Dispose throws, a later call tries
            // again.
            _disposed = true;
        }

        /// <summary>
        /// Throws an exception if disposed.
        /// </summary>
        /// <exception cref="System.ObjectDisposedException">Thrown if the instance is already disposed.</exception>
        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(ToString());
            }
        }
    }
}
