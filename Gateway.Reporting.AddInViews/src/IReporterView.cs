using System;
using System.AddIn.Pipeline;
using Gateway.Plugin.Common.AddInViews;

namespace Gateway.Reporting.AddInViews
{
    /// <summary>
    /// Add-in side view of a reporter: receives the reports sent by agents.
    /// </summary>
    [AddInBase]
    public interface IReporterView : IDisposable
    {
        string Name { get; }

        string Description { get; }

        bool IsInitialized { get; }

        void Initialize(ILoggerFactoryView loggerFactory, IDictionaryView configuration);

        void Report(string agentName, IDictionaryView info);
    }
}
