/*
 * Adapts a string-to-string dictionary in both directions across the add-in isolation boundary:
 * ViewToContractDictionary exposes an add-in view as a contract, and ContractToViewDictionary
 * exposes a received contract as a view. Neither keeps its own data. Every call, including Clone,
 * goes straight to the wrapped object, so results, exceptions and null handling are whatever that
 * object gives.
 */
using System.Collections.Generic;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using Gateway.Plugin.Common.Contracts;
using Gateway.Plugin.Common.AddInViews;

namespace Gateway.Plugin.Common.AddInAdapters
{
    /// <summary>
    /// Wraps an add-in side dictionary view so it can be handed across the isolation boundary as a
    /// contract; every member forwards to the view unchanged.
    /// </summary>
    [AddInAdapter]
    public class ViewToContractDictionary : ContractBase, Contracts.IDictionary
    {
        IDictionaryView _view;
        /// <summary>
        /// A null view is stored as given, and the first member call then throws
        /// NullReferenceException.
        /// </summary>
        public ViewToContractDictionary(IDictionaryView view)
        {
            _view = view;
        }

        #region IDictionary Members

        public void Add(string key, string value)
        {
            _view.Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            return _view.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return _view.Remove(key);
        }

        public bool TryGetValue(string key, out string value)
        {
            return _view.TryGetValue(key, out value);
        }

        public int Count
        {
            get { return _view.Count; }
        }

        public ICollection<string> Values
        {
            get { return _view.Values; }
        }

        public ICollection<string> Keys
        {
            get { return _view.Keys; }
        }

        public void Clear()
        {
            _view.Clear();
        }

        /// <summary>
        /// Returns whatever the view's Clone produces, uncast, so the type of the copy is decided
        /// by the view.
        /// </summary>
        public object Clone()
        {
            return _view.Clone();
        }

        #endregion
    }

    public class ContractToViewDictionary: Gateway.Plugin.Common.AddInViews.IDictionaryView
    {

        Gateway.Plugin.Common.Contracts.IDictionary _contract;
        /// <summary>
        /// Keeping the ContractHandle in a field keeps it reachable, so the lifetime token it
        /// acquired on the contract stays held while this adapter lives. Nothing else reads it.
        /// </summary>
        ContractHandle _handle;
        public ContractToViewDictionary(Gateway.Plugin.Common.Contracts.IDictionary contract)
        {
            _contract = contract;
            // Built from the field just assigned, so the handle and the forwarded calls refer to
            // the same contract.
            _handle = new ContractHandle(_contract);
        }
        public void Add(string key, string value)
        {
            _contract.Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            return _contract.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return _contract.Remove(key);
        }

        public bool TryGetValue(string key, out string value)
        {
            return _contract.TryGetValue(key, out value);
        }

        public int Count
        {
            get { return _contract.Count; }
        }

        public ICollection<string> Values
        {
            get { return _contract.Values; }
        }

        public ICollection<string> Keys
        {
            get { return _contract.Keys; }
        }

        public void Clear()
        {
            _contract.Clear();
        }

        public object Clone()
        {
            return _contract.Clone();
        }
    }


}
