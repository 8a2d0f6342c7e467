/*
 * Contract for a listener plugin that is initialized with a logger factory and configuration, then
 * registers and unregisters Event instances per workflow instance key.
 */
using Gateway.Plugin.Common.HostViews;

namespace Gateway.Listening.HostViews
{
    using System;

    public interface IListenerView : IDisposable
    {
        string Name { get; }
        string Description { get; }
        bool IsInitialized { get; }
        void Initialize(ILoggerFactoryView loggerFactory, IDictionaryView configuration);
        void RegisterEvent(string workflowInstanceKey, Event evt);
        void UnRegisterEvent(string workflowInstanceKey, Event evt);
    }
}
