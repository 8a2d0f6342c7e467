using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using Gateway.Listening.Contracts;
using Gateway.Listening.HostViews;
using Gateway.Plugin.Common.Contracts;
using Gateway.Plugin.Common.HostAdapters;
using Gateway.Plugin.Common.HostViews;

namespace Gateway.Listening.HostAdapters
{
    /// <summary>
    /// All external listener add-ins implement the IListener interface. 
    /// This class is used to adapt out the contract that the 
    /// external listener add-in is implementing. 
    /// </summary>
    [HostAdapter]
    public class ContractToViewAdapterListener : IListenerView, IDisposable
    {
        private readonly IListener _contract;
        private readonly ContractHandle _handle;
        private bool _disposed;

        public ContractToViewAdapterListener(IListener contract)
        {
            _contract = contract;
            // The handle manages the add-in contract's lifetime and is released in Dispose.
            _handle = new ContractHandle(contract);
        }

        public string Name { get { return _contract.Name; } }

        public string Description { get { return _contract.Description; } }

        public bool IsInitialized { get { return _contract.IsInitialized; } }

        /// <summary>
        /// The view that calls into RegisterEvent passes in the view of an event object. 
        /// This marshalling call converts that view into a contract. The target object
        /// will probably just use the contract to register a go/nogo on it's events.
        /// </summary>
        public void RegisterEvent(string workflowInstanceKey, Event evt)
        {
            // Each call wraps the event view in a new contract adapter, so the add-in receives a
            // fresh object on every registration.
            _contract.RegisterEvent(workflowInstanceKey, evt.ToContract<Event, IEvent, ViewToContractEvent>());
        }

        /// <summary>
        /// The view that calls into UnregisterEvent passes in the view of the event
        /// to unregister. This marshalling call converts that view into a contract so
        /// that the listening add-in may decide is it needs to put the event on or 
        /// off it's list of events to notify when necessary
        /// </summary>
        public void UnRegisterEvent(string workflowInstanceKey, Event evt)
        {
            _contract.UnRegisterEvent(workflowInstanceKey, evt.ToContract<Event, IEvent, ViewToContractEvent>());
        }

        public void Dispose()
        {
            // A second Dispose returns here without touching the contract or handle again.
            if (_disposed)
                return;

            // If the add-in's domain has already been unloaded, disposing the contract throws
            // AppDomainUnloadedException; that case is ignored so the handle is still released.
            try
            {
                _contract.Dispose();
            }
            catch (AppDomainUnloadedException) { }

            _handle.Dispose();
            _disposed = true;
        }

        public void Initialize(ILoggerFactoryView loggerFactory, IDictionaryView configuration)
        {
            // Both logger factory and configuration are wrapped as contracts so the add-in can use
            // them across the isolation boundary.
            _contract.Initialize(loggerFactory.ToContract<ILoggerFactoryView, ILoggerFactory, ViewToContractLoggerFactory>(), configuration.ToContract<IDictionaryView, IDictionary, ViewToContractDictionary>());
        }

        /// <summary>
        /// This gets back to the source contract
        /// </summary>
        public IListener SourceContract
        {
            get { return _contract; }
        }
    }
}
