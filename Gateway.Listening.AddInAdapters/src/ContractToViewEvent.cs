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
    /// An event contract to view adapter
    /// </summary>
    public class ContractToViewEvent : IEventView, IDisposable
    {
        #region Data members

        /// <summary>
        /// The event contract
        /// </summary>
        private readonly IEvent _contract;

        /// <summary>
        /// The contract handle for the event contract
        /// </summary>
        private readonly ContractHandle _handle;

        /// <summary>
        /// The dictionary view of the event contract's criteria
        /// </summary>
        private readonly IDictionaryView _dictionaryView;

        /// <summary>
        /// Whether or not this instance has been disposed
        /// </summary>
        private bool _disposed;

        #endregion

        #region Constructors and destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ContractToViewEvent"/> class. 
        /// </summary>
        /// <param name="contract">The contract to wrap with a view</param>
        public ContractToViewEvent(IEvent contract)
        {
            // Holds the contract the host passed in; every later call on this view goes through
            // it, so it must be set before the handle and criteria view below are built from it.
            this._contract = contract;
            // The handle keeps the contract's lifetime tied to this view; it is disposed in
            // Dispose only after the contract itself.
            this._handle = new ContractHandle(this._contract);
            // The criteria are adapted once here and the same view is returned by Criteria on
            // every read.
            this._dictionaryView = Adapt.ToView<IDictionary, IDictionaryView, ContractToViewDictionary>(this._contract.Criteria);
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Invokes the event contract
        /// </summary>
        /// <param name="results">The results to identify the criteria that successfully identified the event</param>
        /// <param name="timeoutInMilliseconds">How long the invocation should be allowed to run (in milliseconds)</param>
        /// <returns>True if the event was successfully invoked otherwise false</returns>
        public bool Invoke(IDictionaryView results, int timeoutInMilliseconds = 30000)
        {
            // The results are turned back into a dictionary contract so they can cross the
            // isolation boundary to the event contract.
            // The result of the contract's Invoke is returned unchanged; the timeout defaults to
            // 30000 ms, 30 seconds, when the caller passes none.
            return this._contract.Invoke(Adapt.ToContract<IDictionaryView, IDictionary, ViewToContractDictionary>(results), timeoutInMilliseconds);
        }

        #endregion

        #region Interface Properties
        
        /// <summary>
        /// Gets the criteria that triggers the event during the polling operation
        /// </summary>
        public IDictionaryView Criteria
        {
            get
            {
                return this._dictionaryView;
            }
        }

        #endregion

        #region Interface Methods

        /// <summary>
        /// Disposes of any resources used by this instance
        /// </summary>
        public void Dispose()
        {
            // A second call returns here, so neither the contract nor the handle is disposed
            // twice.
            if (this._disposed)
            {
                return;
            }

            // Disposing the contract can detach the pipeline, so an unloaded domain is expected
            // here and swallowed so the handle is still released.
            try
            {
                this._contract.Dispose();
            }
            catch (AppDomainUnloadedException)
            {
                // This can happen if the contract wants to dispose of itself (because of the above call).  
                // In this case, the pipeline can already be detached because the dispose call causes it.
                // So we can get an exception that the app domain has been unloaded.  That's ok we don't need to do anything.
            }

            this._handle.Dispose();
            this._disposed = true;
        }

        #endregion
    }
}
