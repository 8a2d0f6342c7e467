/*
 * Serialises actions per key string. Each key has its own lock object, which stays in a shared map
 * only while some call is using it.
 */
namespace ProjectBase.Threading
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Runs actions that share a key one at a time; actions with other keys don't wait.
    /// </summary>
    public class Locker
    {
        private readonly Dictionary<string, KeyLock> _locks = new Dictionary<string, KeyLock>();

        public void SynchronizeAction(string key, Action action)
        {
            KeyLock keyLock;
            lock (_locks)
            {
                if (!_locks.TryGetValue(key, out keyLock))
                {
                    keyLock = new KeyLock();
                    _locks.Add(key, keyLock);
                }

                // Users are counted under the map lock, so the entry cannot be removed while
                // another call is about to lock it.
                keyLock.Users++;
            }

            try
            {
                // Only actions on the same key wait here. The lock is reentrant, so an action can
                // call SynchronizeAction with its own key on the same thread.
                lock (keyLock)
                {
                    action();
                }
            }
            finally
            {
                lock (_locks)
                {
                    // The last user removes the entry, even when the action throws, so the map
                    // holds only keys in use.
                    if (--keyLock.Users == 0)
                    {
                        _locks.Remove(key);
                    }
                }
            }
        }

        private class KeyLock
        {
            public int Users;
        }
    }
}
