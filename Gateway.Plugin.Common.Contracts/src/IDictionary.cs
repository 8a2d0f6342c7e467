using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Collections.Generic;

namespace Gateway.Plugin.Common.Contracts
{
    /// <summary>
    /// Represents a collection of keys and values.
    /// </summary>
    /// <remarks>Null keys and values are not allowed.</remarks>
    [AddInContract]
    public interface IDictionary : IContract
    {
        /// <summary>
        /// Adds the specified key and value to the dictionary.
        /// </summary>
        /// <param name="key">The key of the element to add.</param>
        /// <param name="value">The value of the element to add.</param>
        void Add(string key, string value);

        /// <summary>
        /// Determines whether the dictionary contains a specific key.
        /// </summary>
        /// <param name="key">The key to locate in the dictionary.</param>
        /// <returns>true if the dictionary contains an element with the key; otherwise, false.</returns>
        bool ContainsKey(string key);

        /// <summary>
        /// Removes the value with the specified key from the dictionary.
        /// </summary>
        /// <param name="key">The key of the element to remove.</param>
        /// <returns>true if the element is successfully removed; otherwise, false.
        /// This method also returns false if key was not found in the dictionary.</returns>
        bool Remove(string key);

        /// <summary>
        /// Gets the value associated with the specified key.
        /// </summary>
        /// <param name="key">The key whose value to get.</param>
        /// <param name="value">When this method returns, the value associated with the specified key,
        /// if the key is found; otherwise, the default value for the type of the value parameter.
        /// This parameter is passed uninitialized.</param>
        /// <returns> true if the dictionary contains an element with the specified key;
        /// otherwise, false.</returns>
        bool TryGetValue(string key, out string value);

        /// <summary>
        /// Gets the number of key/value pairs contained in the dictionary.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets a collection containing the values in the dictionary.
        /// </summary>
        ICollection<string> Values { get; }

        /// <summary>
        /// Gets a collection containing the keys in the dictionary.
        /// </summary>
        ICollection<string> Keys { get; }

        /// <summary>
        /// Removes all keys and values from the dictionary.
        /// </summary>
        void Clear();

        /// <summary>
        /// Performs a deep clone of this dictionary.
        /// </summary>
        /// <returns>A deep clone of this dictionary.</returns>
        object Clone();
    }
}
