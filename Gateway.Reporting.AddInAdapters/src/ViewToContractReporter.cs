/*
 * Exposes an add-in reporter view through the contract interface that the host calls across the
 * pipeline boundary. Each member forwards to the wrapped view. Before forwarding, contract
 * arguments (a logger factory and dictionaries) are wrapped as views by Adapt.ToView with the
 * matching contract-to-view adapter types, so the view never handles contracts directly.
 */
using System;
using System.AddIn.Contract;
using Gateway.Plugin.Common.Contracts;

namespace Gateway.Reporting.AddInAdapters
{
    [System.AddIn.Pipeline.AddInAdapter]
    internal partial class ViewToContractReporter : System.AddIn.Pipeline.ContractBase, IContract, IDisposable
    {
        public ViewToContractReporter(AddInViews.IReporterView view)
        {
            // A null view is rejected here, so every forwarding member below can use the view
            // without its own null check.
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            _view = view;
        }

        public string Name { get { return _view.Name; } }

        public string Description { get { return _view.Description; } }

        public bool IsInitialized { get { return _view.IsInitialized; } }

        public void Initialize(ILoggerFactory loggerFactory, IDictionary configuration)
        {
            // Both arguments are converted to view wrappers before the single call to the view.
            _view.Initialize(Adapt.ToView<ILoggerFactory, Gateway.Plugin.Common.AddInViews.ILoggerFactoryView, Gateway.Plugin.Common.AddInAdapters.ContractToViewLoggerFactory>(loggerFactory),
                             Adapt.ToView<IDictionary, Gateway.Plugin.Common.AddInViews.IDictionaryView, Gateway.Plugin.Common.AddInAdapters.ContractToViewDictionary>(configuration));
        }

        public void Report(string agentName, IDictionary info)
        {
            _view.Report(agentName, Adapt.ToView<IDictionary, Gateway.Plugin.Common.AddInViews.IDictionaryView, Gateway.Plugin.Common.AddInAdapters.ContractToViewDictionary>(info));
        }

        public void Dispose()
        {
            _view.Dispose();
        }
    }
}
