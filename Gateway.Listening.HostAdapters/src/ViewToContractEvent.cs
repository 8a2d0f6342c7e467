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
    /// This is the contract that is called by the client app to express
    /// an interest in an event. There may be n of these contracts, one for
    /// each event that a workflow might be interested in. 
    /// </summary>
    public class ViewToContractEvent : ContractBase, IEvent
    {
        private Event _view;
        private readonly IDictionary _criteria;

        public ViewToContractEvent(Event view)
        {
            _view = view;
            // The criteria are converted once here and the same contract is returned on every
            // read, so each call to Criteria does not build a new adapter.
            _criteria = _view.Criteria.ToContract<IDictionaryView, IDictionary, ViewToContractDictionary>();
        }

        public bool Invoke(IDictionary results, int timeoutInMilliseconds = 30000)
        {
            // Results arrive as a contract from the add-in side and are wrapped as a view before
            // the host event sees them.
            return _view.Invoke(results.ToView<IDictionary, IDictionaryView, ContractToViewDictionary>(), timeoutInMilliseconds);
        }

        public IDictionary Criteria { get { return _criteria; } }

        public void Dispose()
        {
            // Repeat calls are harmless because the view is cleared after the first disposal.
            if (_view != null)
            {
                _view.Dispose();
                _view = null;
            }
        }

    }
}
