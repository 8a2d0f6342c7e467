// Stands in for a reporter plug-in written by others (none is here): appends each report it gets,
// one line each, to "Reports/reports.txt" beside this assembly.
using System;
using System.AddIn;
using System.IO;
using System.Linq;
using Gateway.Plugin.Common.AddInViews;
using Gateway.Reporting.AddInViews;

namespace Gateway.Stubs.AddIns
{
    [AddIn("FileReporter")]
    public class FileReporter : IReporterView
    {
        private readonly string _file = Path.Combine(Path.GetDirectoryName(typeof(FileReporter).Assembly.Location), "Reports", "reports.txt");
        private readonly object _lock = new object();
        private ILoggerView _logger;

        public string Name { get { return "FileReporter"; } }

        public string Description { get { return "Writes each report to a file."; } }

        public bool IsInitialized { get { return _logger != null; } }

        public void Initialize(ILoggerFactoryView loggerFactory, IDictionaryView configuration)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            _logger = loggerFactory.GetLogger(typeof(FileReporter));
            _logger.LogInfoFormat("FileReporter initialized, writing to '{0}'", _file);
        }

        public void Report(string agentName, IDictionaryView info)
        {
            var line = string.Format("{0:o} {1}: {2}", DateTime.UtcNow, agentName,
                string.Join("; ", info.Keys.Select(key => { string value; info.TryGetValue(key, out value); return key + "=" + value; })));
            lock (_lock)
            {
                File.AppendAllText(_file, line + Environment.NewLine);
            }
            _logger.LogInfoFormat("FileReporter wrote the report of '{0}'", agentName);
        }

        public void Dispose()
        {
            if (_logger != null)
            {
                _logger.LogInfo("FileReporter disposed");
            }
        }
    }
}
