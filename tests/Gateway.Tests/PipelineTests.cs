/*
 * Drives the plug-in repository under xUnit, which builds a fresh instance per test, so each test
 * gets its own PluginRepository and its own in-memory log4net appender on the root logger. The
 * tests check three things: add-in logging reaches the host, disposing stops add-in work and
 * rejects later use, and a missing folder is rejected by parameter name.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Gateway.Listening.HostViews;
using Gateway.Plugin.Common.ViewAdapters;
using Gateway.Plugin.Configuration;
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
            // Attaches the memory appender to the root logger so add-in log events can be
            // inspected; Dispose detaches it so appenders from earlier tests don't pile up.
            BasicConfigurator.Configure(_log);
            _repository = new PluginRepository(PipelinePath, PluginsPath);
        }

        public void Dispose()
        {
            // DisposeShutsTheAddInsDown has already disposed the repository, so this second
            // Dispose must not throw.
            _repository.Dispose();
            ((Hierarchy)log4net.LogManager.GetRepository()).Root.RemoveAppender(_log);
        }

        [Fact]
        public void AddInLogReachesTheHostLogger()
        {
            _repository.ResolveAll<IListenerView>().Single().Initialize(_loggerFactory, new DictionaryAdapter(new Dictionary()));
            Assert.Contains(_log.GetEvents(), e => e.LoggerName == "Gateway.Stubs.AddIns.FileListener");
        }

        [Fact]
        public void DisposeShutsTheAddInsDown()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            var calls = 0;
            var listener = _repository.ResolveAll<IListenerView>().Single();
            listener.Initialize(_loggerFactory, new DictionaryAdapter(new Dictionary()));
            // The callback counts each invocation, so any call after the repository is disposed
            // makes calls non-zero.
            listener.RegisterEvent("wf-2", new Event(_loggerFactory, (results, key) => Interlocked.Increment(ref calls) > 0,
                "wf-2", new DictionaryAdapter(new Dictionary { { "File", file } })));

            _repository.Dispose();
            // The file appears only after disposal, and 700 ms gives a listener that is still
            // running time to fire before calls is checked.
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
            // Each folder is checked separately, and ParamName tells which argument was at fault.
            Assert.Equal("pipelineStoreLocation", Assert.Throws<ArgumentException>(() => new PluginRepository(missing, PluginsPath)).ParamName);
            Assert.Equal("addInPath", Assert.Throws<ArgumentException>(() => new PluginRepository(PipelinePath, missing)).ParamName);
        }
    }
}
