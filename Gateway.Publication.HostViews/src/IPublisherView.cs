/*
 * Host-side publisher interface: initialize it with a service port and a logger factory view, then
 * publish or unpublish agents.
 */
using Gateway.Plugin.Common.HostViews;

namespace Gateway.Publication.HostViews
{
    /// <summary>
    /// Host-side view of a publisher plug-in.
    /// </summary>
    public interface IPublisherView
    {
        string Name { get; }

        string Description { get; }

        bool IsInitialized { get; }

        void Initialize(int servicePort, ILoggerFactoryView loggerFactory);

        void PublishAgent(IAgentInfo info);

        void UnpublishAgent(IAgentInfo info);
    }
}
