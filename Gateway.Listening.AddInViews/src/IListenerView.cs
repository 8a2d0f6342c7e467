using System;
using System.AddIn.Pipeline;
using Gateway.Plugin.Common.AddInViews;

namespace Gateway.Listening.AddInViews
{
    /// <summary>
    /// Add-in side view of a listener: fires the events registered for workflow instances.
    /// </summary>
    [AddInBase]
    public interface IListenerView : IDisposable
    {
        string Name { get; }

        string Description { get; }

        bool IsInitialized { get; }

        void Initialize(ILoggerFactoryView loggerFactory, IDictionaryView configuration);

        void RegisterEvent(string workflowInstanceKey, IEventView evt);

        /// <summary>
        /// The event is a new view of the registered one: match it by key and criteria, not by reference.
        /// </summary>
        void UnRegisterEvent(string workflowInstanceKey, IEventView evt);
    }
}
