// Stands in for a publisher plug-in written by others (none is here): writes one file per
// published agent, with its fields, into the folder "Published" beside this assembly, and removes
// it on unpublish.
using System.AddIn;
using System.IO;
using Gateway.Plugin.Common.AddInViews;
using Gateway.Publication.AddInViews;

namespace Gateway.Stubs.AddIns
{
    [AddIn("FilePublisher")]
    public class FilePublisher : IPublisherView
    {
        private readonly string _folder = Path.Combine(Path.GetDirectoryName(typeof(FilePublisher).Assembly.Location), "Published");
        private ILoggerView _logger;

        public string Name { get { return "FilePublisher"; } }

        public string Description { get { return "Writes one file per published agent."; } }

        public bool IsInitialized { get { return _logger != null; } }

        public void Initialize(int servicePort, ILoggerFactoryView loggerFactory)
        {
            Directory.CreateDirectory(_folder);
            _logger = loggerFactory.GetLogger(typeof(FilePublisher));
            _logger.LogInfoFormat("FilePublisher initialized for port {0} in '{1}'", servicePort, _folder);
        }

        public void PublishAgent(IAgentInfo info)
        {
            File.WriteAllLines(PathOf(info), new[]
            {
                "AgentName=" + info.AgentName, "AgentVersion=" + info.AgentVersion, "Uuid=" + info.Uuid,
                "JobRootEndpoint=" + info.JobRootEndpoint, "StatusUrl=" + info.StatusUrl,
                "SessionId=" + info.SessionId, "SerialNumber=" + info.SerialNumber
            });
            _logger.LogInfoFormat("FilePublisher published '{0}'", info.AgentName);
        }

        public void UnpublishAgent(IAgentInfo info)
        {
            File.Delete(PathOf(info));
            _logger.LogInfoFormat("FilePublisher unpublished '{0}'", info.AgentName);
        }

        public void Dispose()
        {
            if (_logger != null)
            {
                _logger.LogInfo("FilePublisher disposed");
            }
        }

        private string PathOf(IAgentInfo info)
        {
            return Path.Combine(_folder, info.Uuid + ".txt");
        }
    }
}
