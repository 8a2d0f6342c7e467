/*
 * Adapters carry a string dictionary across the add-in boundary in both directions.
 * ViewToContractDictionary turns a host view into a contract the add-in can call.
 * ContractToViewDictionary turns a contract received from an add-in back into a host view. Neither
 * keeps data of its own, so duplicate keys, missing keys and null arguments behave as the wrapped
 * object makes them, and changes made through either side land in that object.
 */
using System.Collections.Generic;
using System.AddIn.Pipeline;
using Gateway.Plugin.Common.Contracts;
using Gateway.Plugin.Common.HostViews;

namespace Gateway.Plugin.Common.HostAdapters
{
    /// <summary>
    /// Hands a host dictionary view across the boundary as a contract; every member forwards to
    /// the view unchanged.
    /// </summary>
    public class ViewToContractDictionary : ContractBase, IDictionary
    {
        private readonly IDictionaryView _view;

        /// <summary>
        /// A null view is accepted here, and the first forwarded call then throws
        /// NullReferenceException.
        /// </summary>
        public ViewToContractDictionary(IDictionaryView view)
        {
            _view = view;
        }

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
        /// Returns whatever the view's Clone returns, with no copying or wrapping added here.
        /// </summary>
        public object Clone()
        {
            return _view.Clone();
        }
    }

    /// <summary>
    /// Presents a dictionary contract that came from an add-in as a host view; every member
    /// forwards to the contract unchanged.
    /// </summary>
    [HostAdapter]
    public class ContractToViewDictionary : IDictionaryView
    {
        private readonly IDictionary _contract;
        /// <summary>
        /// No member reads this field; it is assigned once in the constructor.
        /// </summary>
        private readonly ContractHandle _handle;

        public ContractToViewDictionary(IDictionary contract)
        {
            _contract = contract;
            // Keeps the contract alive for as long as this adapter exists.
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
            // The clone comes from the contract side as a plain object, so callers must cast it.
            return _contract.Clone();
        }
    }
}
