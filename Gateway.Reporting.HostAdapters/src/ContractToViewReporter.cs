/*
 * Presents a reporter add-in's IReporter contract to the host as an IReporterView. Properties and
 * calls pass straight to the contract, and view arguments are turned into contracts first. Dispose
 * releases the contract and then the handle that keeps it alive.
 */
using Gateway.Plugin.Common.Contracts;
using Gateway.Plugin.Common.HostAdapters;
using Gateway.Plugin.Common.HostViews;
using Gateway.Reporting.Contracts;
using Gateway.Reporting.HostViews;
using System;
using System.AddIn.Pipeline;

namespace Gateway.Reporting.HostAdapters
{
    [HostAdapter]
    public class ContractToViewReporter : IReporterView, IDisposable
    {
        private readonly IReporter _contract;
        private ContractHandle _handle;
        private bool _disposed;

        public ContractToViewReporter(IReporter contract)
        {
            _contract = contract;
            // The ContractHandle takes a lifetime token on the contract, keeping it alive until
            // the handle is disposed.
            _handle = new ContractHandle(contract);
        }

        public string Name
        {
            get { return _contract.Name; }
        }

        public string Description
        {
            get { return _contract.Description; }
        }

        public bool IsInitialized
        {
            get { return _contract.IsInitialized; }
        }

        public void Initialize(ILoggerFactoryView loggerFactory,
            IDictionaryView configuration)
        {
            if (loggerFactory == null)
            {
                throw new ArgumentNullException("loggerFactory");
            }

            // Each view is wrapped by its view-to-contract adapter so that the add-in receives
            // contracts, not host views.
            _contract.Initialize(loggerFactory.ToContract<ILoggerFactoryView, ILoggerFactory, ViewToContractLoggerFactory>(),
                configuration.ToContract<IDictionaryView, IDictionary, ViewToContractDictionary>());
        }

        public void Report(string agentName, IDictionaryView info)
        {
            _contract.Report(agentName, info.ToContract<IDictionaryView, IDictionary, ViewToContractDictionary>());
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            try
            {
                // AppDomainUnloadedException is swallowed so that the handle below is still
                // released when the add-in's domain is already gone.
                _contract.Dispose();
            }
            catch (AppDomainUnloadedException) { } // nothing we can do

            _handle.Dispose();
            // The flag is set only after both steps, and later calls return early.
            _disposed = true;
        }
    }
}
