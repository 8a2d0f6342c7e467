// Stands in for a listener plug-in written by others (none is here): fires a registered event
// when the file named by its criteria "File" appears, and forgets the event once handled.
using System;
using System.AddIn;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Gateway.Listening.AddInViews;
using Gateway.Plugin.Common.AddInViews;

namespace Gateway.Stubs.AddIns
{
    [AddIn("FileListener")]
    public class FileListener : IListenerView
    {
        private const string FileKey = "File";
        private readonly List<Registration> _events = new List<Registration>();
        private readonly object _poll = new object();
        private ILoggerView _logger;
        private Timer _timer;

        public string Name { get { return "FileListener"; } }

        public string Description { get { return "Fires an event when the file named by its criteria 'File' appears."; } }

        public bool IsInitialized { get { return _timer != null; } }

        public void Initialize(ILoggerFactoryView loggerFactory, IDictionaryView configuration)
        {
            _logger = loggerFactory.GetLogger(typeof(FileListener));
            _timer = new Timer(Poll, null, 200, 200);
            _logger.LogInfo("FileListener initialized");
        }

        public void RegisterEvent(string workflowInstanceKey, IEventView evt)
        {
            string file;
            if (!evt.Criteria.TryGetValue(FileKey, out file))
            {
                throw new ArgumentException("The criteria name no 'File'.", "evt");
            }
            lock (_events)
            {
                _events.Add(new Registration { Key = workflowInstanceKey, File = file, Event = evt });
            }
            _logger.LogInfoFormat("FileListener registered '{0}' on file '{1}'", workflowInstanceKey, file);
        }

        public void UnRegisterEvent(string workflowInstanceKey, IEventView evt)
        {
            string file;
            evt.Criteria.TryGetValue(FileKey, out file);
            lock (_events)
            {
                _events.RemoveAll(r => r.Key == workflowInstanceKey && r.File == file);
            }
            _logger.LogInfoFormat("FileListener unregistered '{0}'", workflowInstanceKey);
        }

        public void Dispose()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _logger.LogInfo("FileListener disposed");
            }
            lock (_events)
            {
                _events.Clear();
            }
        }

        /// <summary>
        /// Invokes the event of each file found; an event whose Invoke returns false is tried again
        /// on a later poll.
        /// </summary>
        private void Poll(object state)
        {
            if (!Monitor.TryEnter(_poll))
            {
                return;
            }
            try
            {
                Registration[] found;
                lock (_events)
                {
                    found = _events.Where(r => File.Exists(r.File)).ToArray();
                }
                foreach (var registration in found)
                {
                    _logger.LogInfoFormat("FileListener found '{0}' for '{1}'", registration.File, registration.Key);
                    var results = new Results { { FileKey, registration.File }, { "Content", File.ReadAllText(registration.File) } };
                    if (registration.Event.Invoke(results))
                    {
                        lock (_events)
                        {
                            _events.Remove(registration);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogErrorFormat("FileListener failed to invoke an event: {0}", ex);
            }
            finally
            {
                Monitor.Exit(_poll);
            }
        }

        private class Registration
        {
            public string Key;
            public string File;
            public IEventView Event;
        }

        private class Results : Dictionary<string, string>, IDictionaryView
        {
            ICollection<string> IDictionaryView.Values { get { return Values; } }

            ICollection<string> IDictionaryView.Keys { get { return Keys; } }

            public object Clone()
            {
                var clone = new Results();
                foreach (var pair in this)
                {
                    clone.Add(pair.Key, pair.Value);
                }
                return clone;
            }
        }
    }
}
