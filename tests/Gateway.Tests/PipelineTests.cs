using System;
using System.IO;
using System.Linq;
using System.Threading;
using Gateway.Listening.HostViews;
using Gateway.Plugin.Common.ViewAdapters;
using Gateway.Plugin.Configuration;
using Gateway.Publication.HostViews;
using Gateway.Reporting.HostViews;
using log4net.Appender;
using log4net.Config;
using log4net.Repository.Hierarchy;
using ProjectBase.Configuration;
using ProjectBase.Logging;
using Xunit;

namespace Gateway.Tests
{
    /// <summary>
    /// The plug-in pipeline through the real PluginRepository, over the Pipeline and Plugins
    /// folders that Pipeline.targets lays out beside the tests, with the stand-in add-ins.
    /// </summary>
    public class PipelineTests : IDisposable
    {
        private static readonly string PipelinePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pipeline");
        private static readonly string PluginsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");

        private readonly MemoryAppender _log = new MemoryAppender();
        private readonly LoggerFactoryAdapter _loggerFactory = new LoggerFactoryAdapter(LoggerHelper.LoggerFactory);
        private readonly PluginRepository _repository;

        public PipelineTests()
        {
            BasicConfigurator.Configure(_log);
            _repository = new PluginRepository(PipelinePath, PluginsPath);
        }

        public void Dispose()
        {
            _repository.Dispose();
            ((Hierarchy)log4net.LogManager.GetRepository()).Root.RemoveAppender(_log);
        }

        [Fact]
        public void ListenerEventComesBackToTheHostCallbackAndTheHostLoggerGetsTheAddInLog()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            var fired = new ManualResetEventSlim();
            var calls = 0;
            string found = null;
            var listener = _repository.ResolveAll<IListenerView>().Single();
            listener.Initialize(_loggerFactory, new DictionaryAdapter(new Dictionary()));
            var evt = new Event(_loggerFactory, (results, key) =>
            {
                string value;
                results.TryGetValue("Content", out value);
                found = key + ":" + value;
                Interlocked.Increment(ref calls);
                fired.Set();
                return true;
            }, "wf-1", new DictionaryAdapter(new Dictionary { { "File", file } }));

            listener.RegisterEvent("wf-1", evt);
            File.WriteAllText(file, "arrived");
            try
            {
                Assert.True(fired.Wait(10000));
                Thread.Sleep(700);
            }
            finally
            {
                File.Delete(file);
            }

            Assert.Equal("wf-1:arrived", found);
            Assert.Equal(1, calls);
            Assert.Contains(_log.GetEvents(), e => e.LoggerName == "Gateway.Stubs.AddIns.FileListener"
                && e.RenderedMessage == "FileListener found '" + file + "' for 'wf-1'");
        }

        [Fact]
        public void ReportAndPublicationCrossWithTheirDataIntact()
        {
            var reporter = _repository.ResolveAll<IReporterView>().Single();
            reporter.Initialize(_loggerFactory, new DictionaryAdapter(new Dictionary()));
            var agentName = "agent-" + Guid.NewGuid();
            reporter.Report(agentName, new DictionaryAdapter(new Dictionary { { "Info", "disk full" }, { "Level", "3" } }));
            var reports = File.ReadAllLines(Path.Combine(PluginsPath, "FileReporter", "Reports", "reports.txt"));
            Assert.Contains(reports, line => line.EndsWith(" " + agentName + ": Info=disk full; Level=3"));

            var publisher = _repository.ResolveAll<IPublisherView>().Single();
            publisher.Initialize(8099, _loggerFactory);
            var info = new AgentInfo { Uuid = Guid.NewGuid().ToString("D") };
            var published = Path.Combine(PluginsPath, "FilePublisher", "Published", info.Uuid + ".txt");
            publisher.PublishAgent(info);
            Assert.Equal(new[]
            {
                "AgentName=a", "AgentVersion=v", "Uuid=" + info.Uuid, "JobRootEndpoint=http://localhost:8099/",
                "StatusUrl=http://localhost:8099/agents/1", "SessionId=s", "SerialNumber=n"
            }, File.ReadAllLines(published));
            publisher.UnpublishAgent(info);
            Assert.False(File.Exists(published));
        }

        [Fact]
        public void DisposeShutsTheAddInsDown()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            var calls = 0;
            var listener = _repository.ResolveAll<IListenerView>().Single();
            listener.Initialize(_loggerFactory, new DictionaryAdapter(new Dictionary()));
            listener.RegisterEvent("wf-2", new Event(_loggerFactory, (results, key) => Interlocked.Increment(ref calls) > 0,
                "wf-2", new DictionaryAdapter(new Dictionary { { "File", file } })));

            _repository.Dispose();
            File.WriteAllText(file, "late");
            Thread.Sleep(700);
            File.Delete(file);

            Assert.Equal(0, calls);
            Assert.Contains(_log.GetEvents(), e => e.RenderedMessage == "FileListener disposed");
            Assert.Throws<ObjectDisposedException>(() => _repository.ResolveAll<IListenerView>());
        }

        [Fact]
        public void MissingFoldersFail()
        {
            var missing = Path.Combine(PipelinePath, "Missing");
            Assert.Equal("pipelineStoreLocation", Assert.Throws<ArgumentException>(() => new PluginRepository(missing, PluginsPath)).ParamName);
            Assert.Equal("addInPath", Assert.Throws<ArgumentException>(() => new PluginRepository(PipelinePath, missing)).ParamName);
        }

        private class AgentInfo : IAgentInfo
        {
            public string JobRootEndpoint { get { return "http://localhost:8099/"; } }
            public string StatusUrl { get { return "http://localhost:8099/agents/1"; } }
            public string AgentName { get { return "a"; } }
            public string AgentVersion { get { return "v"; } }
            public string Uuid { get; set; }
            public string SessionId { get { return "s"; } }
            public string SerialNumber { get { return "n"; } }
        }
    }
}
