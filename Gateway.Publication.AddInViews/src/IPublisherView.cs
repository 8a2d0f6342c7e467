using System;
using System.AddIn.Pipeline;
using Gateway.Plugin.Common.AddInViews;

namespace Gateway.Publication.AddInViews
{
    /// <summary>
    /// Add-in side view of a publisher: publishes agents to a repository of its own.
    /// </summary>
    [AddInBase]
    public interface IPublisherView : IDisposable
    {
        string Name { get; }

        string Description { get; }

        bool IsInitialized { get; }

        void Initialize(int servicePort, ILoggerFactoryView loggerFactory);

        void PublishAgent(IAgentInfo info);

        void UnpublishAgent(IAgentInfo info);
    }
}
