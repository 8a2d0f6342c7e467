using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using Gateway.Plugin.Common.Contracts;

namespace Gateway.Reporting.Contracts
{
    /// <summary>
    /// A reporter add-in: receives the reports sent by agents.
    /// </summary>
    [AddInContract]
    public interface IReporter : IContract, IDisposable
    {
        string Name { get; }

        string Description { get; }

        bool IsInitialized { get; }

        void Initialize(ILoggerFactory loggerFactory, IDictionary configuration);

        void Report(string agentName, IDictionary info);
    }
}
