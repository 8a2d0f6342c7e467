using System.Collections.Generic;
using Gateway.Plugin.Common.HostViews;
using ProjectBase.Configuration;

namespace Gateway.Plugin.Common.ViewAdapters
{
    /// <summary>
    /// Presents a host dictionary as the view that travels to the plug-ins; changes made through
    /// the view reach the dictionary.
    /// </summary>
    public class DictionaryAdapter : IDictionaryView
    {
        private readonly Dictionary _dictionary;

        public DictionaryAdapter(Dictionary dictionary)
        {
            _dictionary = dictionary;
        }

        public void Add(string key, string value)
        {
            _dictionary.Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            return _dictionary.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return _dictionary.Remove(key);
        }

        public bool TryGetValue(string key, out string value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        public int Count
        {
            get { return _dictionary.Count; }
        }

        public ICollection<string> Values
        {
            get { return _dictionary.Values; }
        }

        public ICollection<string> Keys
        {
            get { return _dictionary.Keys; }
        }

        public void Clear()
        {
            _dictionary.Clear();
        }

        /// <summary>
        /// A copy of the dictionary itself, which can cross the boundary.
        /// </summary>
        public object Clone()
        {
            return _dictionary.Clone();
        }
    }
}
