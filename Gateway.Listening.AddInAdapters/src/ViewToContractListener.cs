namespace Gateway.Listening.AddInAdapters
{
    using System;
    using System.AddIn.Contract;
    using System.AddIn.Pipeline;

    using Gateway.Listening.AddInViews;
    using Gateway.Listening.Contracts;
    using Gateway.Plugin.Common.AddInAdapters;
    using Gateway.Plugin.Common.AddInViews;
    using Gateway.Plugin.Common.Contracts;

    /// <summary>
    /// A listener contract for view adapter
    /// </summary>
    [AddInAdapter]
    public class ViewToContractListener : ContractBase, IListener
    {
        #region Data members

        /// <summary>
        /// The listener view
        /// </summary>
        private readonly IListenerView _view;

        #endregion

        #region Constructors and destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewToContractListener"/> class. 
        /// </summary>
        /// <param name="view">The listener view</param>
        public ViewToContractListener(IListenerView view)
        {
            this._view = view;
        }

        #endregion

        #region Interface Properties

        /// <summary>
        /// Gets the name of the adapter (as known by the consuming system)
        /// </summary>
        public string Name
        {
            get
            {
                // Read from the view on each access, not cached, so the host always sees the
                // listener's current name.
                return this._view.Name;
            }
        }

        /// <summary>
        /// Gets a description of the adapter (as known by the consuming system)
        /// </summary>
        public string Description
        {
            get
            {
                return this._view.Description;
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the listener implementation is initialized.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                // Reports the view's own state; the listener view, not this adapter, tracks
                // whether Initialize has run.
                return this._view.IsInitialized;
            }
        }

        #endregion

        #region Interface Methods

        /// <summary>
        /// Initialize the adapter
        /// </summary>
        /// <param name="loggerFactory">A logger factory that can be used to create a logger for the instance</param>
        /// <param name="configuration">The configuration dictionary that can be used to configure the instance during initialization</param>
        /// <exception cref="ArgumentNullException">
        /// </exception>
        /// Raised when the <paramref name="loggerFactory"/> or the <paramref name="configuration"/> parameters are null
        /// <exception cref="FatalException">
        /// </exception>
        /// Raised when an unrecoverable system exception is caught while performing the initialization
        public void Initialize(ILoggerFactory loggerFactory, IDictionary configuration)
        {
            // Both arguments are wrapped as views before reaching the listener, so the listener
            // never touches the raw contracts; null checks are left to the listener view.
            this._view.Initialize(Adapt.ToView<ILoggerFactory, ILoggerFactoryView, ContractToViewLoggerFactory>(loggerFactory),
                                                Adapt.ToView<IDictionary, IDictionaryView, ContractToViewDictionary>(configuration));
        }

        /// <summary>
        /// Registers the event for the specified workflow instance
        /// </summary>
        /// <param name="workflowInstanceKey">The workflow instance key that identifies the workflow instance this listener is registering on behalf of</param>
        /// <param name="evt">The event being registered</param>
        /// <exception cref="ArgumentNullException">
        /// </exception>
        /// Raised when the <paramref name="workflowInstanceKey"/> or the <paramref name="evt"/> parameter is null
        /// <exception cref="InvalidOperationException">
        /// </exception>
        /// Raised when the listener's initialize method is not called prior to calling register event
        /// <exception cref="FatalException">
        /// </exception>
        /// Raised when an unrecoverable system exception is caught while registering the event
        public void RegisterEvent(string workflowInstanceKey, IEvent evt)
        {
            // Each registration wraps the event in a new view, so the listener sees a separate
            // view object for every call even for the same event.
            this._view.RegisterEvent(workflowInstanceKey, Adapt.ToView<IEvent, IEventView, ContractToViewEvent>(evt));
        }

        /// <summary>
        /// Unregisters the event for the specified workflow instance
        /// </summary>
        /// <param name="workflowInstanceKey">The workflow instance key that identifies the workflow instance this listener is unregistering on behalf of</param>
        /// <param name="evt">The event being unregistered</param>
        /// <exception cref="ArgumentNullException">
        /// </exception>
        /// Raised when the <paramref name="workflowInstanceKey"/> or the <paramref name="evt"/> parameter is null
        /// <exception cref="InvalidOperationException">
        /// </exception>
        /// Raised when the listener's initialize method is not called prior to calling unregister event
        /// <exception cref="FatalException">
        /// </exception>
        /// Raised when an unrecoverable system exception is caught while unregistering the event
        public void UnRegisterEvent(string workflowInstanceKey, IEvent evt)
        {
            // Unregistering wraps the event in a new view too, so the listener cannot rely on it
            // being the same view object it got at registration and must match by something other
            // than reference.
            this._view.UnRegisterEvent(workflowInstanceKey, Adapt.ToView<IEvent, IEventView, ContractToViewEvent>(evt));
        }

        /// <summary>
        /// Disposes of any resources used by this instance
        /// </summary>
        public void Dispose()
        {
            // The view is only assigned in the constructor, so this check only matters when the
            // adapter was built with a null view. Repeated calls pass straight to the view, so
            // repeated disposal is left to the view to handle.
            if (this._view != null)
            {
                this._view.Dispose();
            }
        }

        #endregion
    }
}
