using System;
using System.Collections.Generic;
using Gateway.Listening.HostViews;
using ProjectBase.Configuration;

namespace Gateway.Business.Listening
{
    public interface IEventService
    {
        /// <summary>
        /// Throws ArgumentException when no listener plugin has the given name. The listener is
        /// initialized if needed; the wait is not registered until Register is called.
        /// </summary>
        IEventBu Create(string listenerName, IDictionary<string, string> criteria, string workflowInstanceKey, Uri callbackUrl, string callbackOperation);

        void DeleteEvent(Guid id);

        IEnumerable<IEventBu> GetEvents();

        /// <summary>
        /// Return all listeners available in actual plugin plateform
        /// </summary>
        /// <returns>A list of listeners</returns>
        IEnumerable<IListenerView> GetListeners();

        IListenerView GetListener(string name);
    }
}
