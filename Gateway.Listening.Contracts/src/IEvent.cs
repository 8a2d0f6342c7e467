using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using Gateway.Plugin.Common.Contracts;

namespace Gateway.Listening.Contracts
{
    /// <summary>
    /// An event registered on a listener; invoking it calls the host back with the results.
    /// </summary>
    [AddInContract]
    public interface IEvent : IContract, IDisposable
    {
        IDictionary Criteria { get; }

        /// <summary>
        /// Returns true when the host handled the event, false when it must be invoked again.
        /// </summary>
        bool Invoke(IDictionary results, int timeoutInMilliseconds = 30000);
    }
}
