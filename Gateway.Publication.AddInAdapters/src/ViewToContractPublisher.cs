/*
 * Add-in side adapters for the publisher pipeline. ViewToContractPublisher lets the host drive a
 * publisher plug-in through the IPublisher contract. On Initialize it converts the host's logger
 * factory contract to a view, and it wraps each AgentInfo in a ContractToViewAgentInfo before
 * passing it to the plug-in.
 */
using System;
using System.AddIn.Pipeline;
using Gateway.Plugin.Common.AddInAdapters;
using Gateway.Plugin.Common.AddInViews;
using Gateway.Plugin.Common.Contracts;
using Gateway.Publication.AddInViews;
using Gateway.Publication.Contracts;

namespace Gateway.Publication.AddInAdapters
{
    /// <summary>
    /// Add-in-side adapter: lets the host call a publisher plug-in through the IPublisher contract.
    /// </summary>
    [AddInAdapter]
    public class ViewToContractPublisher : ContractBase, IPublisher
    {
        private readonly IPublisherView _view;

        public ViewToContractPublisher(IPublisherView view)
        {
            // A null view is rejected at construction, so later members can use _view without
            // checks.
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            _view = view;
        }

        public string Name { get { return _view.Name; } }

        public string Description { get { return _view.Description; } }

        public bool IsInitialized { get { return _view.IsInitialized; } }

        public void Initialize(int servicePort, ILoggerFactory loggerFactory)
        {
            // The logger factory contract goes to ToView, whose type arguments name
            // ContractToViewLoggerFactory as the view adapter.
            _view.Initialize(servicePort, loggerFactory.ToView<ILoggerFactory, ILoggerFactoryView, ContractToViewLoggerFactory>());
        }

        public void PublishAgent(AgentInfo info)
        {
            // A fresh wrapper is made on each call, so the plug-in cannot match a later
            // UnpublishAgent to this call by reference and has to compare fields such as Uuid.
            _view.PublishAgent(new ContractToViewAgentInfo(info));
        }

        public void UnpublishAgent(AgentInfo info)
        {
            _view.UnpublishAgent(new ContractToViewAgentInfo(info));
        }

        public void Dispose()
        {
            _view.Dispose();
        }
    }

    /// <summary>
    /// Presents the agent information that crossed the boundary as the add-in's view of it.
    /// </summary>
    public class ContractToViewAgentInfo : IAgentInfo
    {
        private readonly AgentInfo _info;

        public ContractToViewAgentInfo(AgentInfo info)
        {
            _info = info;
        }

        /// <summary>
        /// Each property reads the stored AgentInfo on every access.
        /// </summary>
        public string JobRootEndpoint { get { return _info.JobRootEndpoint; } }

        public string StatusUrl { get { return _info.StatusUrl; } }

        public string AgentName { get { return _info.AgentName; } }

        public string AgentVersion { get { return _info.AgentVersion; } }

        public string Uuid { get { return _info.Uuid; } }

        public string SessionId { get { return _info.SessionId; } }

        public string SerialNumber { get { return _info.SerialNumber; } }
    }
}
