/*
 * Host-side reporter interface: initialize it with a logger factory and a configuration
 * dictionary, then report each agent's info dictionary by agent name.
 */
using Gateway.Plugin.Common.HostViews;

namespace Gateway.Reporting.HostViews
{
    /// <summary>
    /// Host-side view of a reporter plug-in.
    /// </summary>
    public interface IReporterView
    {
        string Name { get; }

        string Description { get; }

        bool IsInitialized { get; }

        void Initialize(ILoggerFactoryView loggerFactory, IDictionaryView configuration);

        void Report(string agentName, IDictionaryView info);
    }
}
