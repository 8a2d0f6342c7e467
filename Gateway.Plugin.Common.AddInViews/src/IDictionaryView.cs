using System.Collections.Generic;

namespace Gateway.Plugin.Common.AddInViews
{
    /// <summary>
    /// A string to string dictionary as seen on this side of the add-in boundary.
    /// </summary>
    public interface IDictionaryView
    {
        void Add(string key, string value);

        bool ContainsKey(string key);

        bool Remove(string key);

        bool TryGetValue(string key, out string value);

        int Count { get; }

        ICollection<string> Values { get; }

        ICollection<string> Keys { get; }

        void Clear();

        /// <summary>
        /// Performs a deep clone of this dictionary.
        /// </summary>
        object Clone();
    }
}
