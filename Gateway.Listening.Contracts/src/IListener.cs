/*
 * Contract for listener add-ins across the boundary: the host initializes one with logger and
 * configuration contracts, then registers and unregisters events under a workflow instance key.
 */
using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using Gateway.Plugin.Common.Contracts;

namespace Gateway.Listening.Contracts
{
    /// <summary>
    /// A listener add-in: fires the events registered for workflow instances.
    /// </summary>
    [AddInContract]
    public interface IListener : IContract, IDisposable
    {
        string Name { get; }

        string Description { get; }

        bool IsInitialized { get; }

        void Initialize(ILoggerFactory loggerFactory, IDictionary configuration);

        void RegisterEvent(string workflowInstanceKey, IEvent evt);

        void UnRegisterEvent(string workflowInstanceKey, IEvent evt);
    }
}
