using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gateway.Data;
using Gateway.Listening.HostViews;
using Gateway.Plugin.Common;
using Gateway.Plugin.Common.ViewAdapters;
using Gateway.Plugin.Configuration;
using Gateway.WorkflowService;
using ProjectBase.Configuration;
using ProjectBase.Logging;
using ProjectBase.Tools.Logging.Wrapper;

namespace Gateway.Business.Listening
{
    /// <summary>
    /// On construction every stored wait is loaded and re-registered with its listener,
    /// initializing listeners as needed.
    /// </summary>
    public class EventService : IEventService
    {
        private readonly IUnitOfWorkFactory _unitOfWorkFactory;
        private readonly IPluginRepository _pluginRepository;
        private readonly IWorkflowService _workflowService;
        private readonly object _listenerInitializeLock;

        public EventService(IUnitOfWorkFactory unitOfWorkFactory, IPluginRepository pluginRepository, IWorkflowService workflowService)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
            _pluginRepository = pluginRepository;
            _workflowService = workflowService;
            _listenerInitializeLock = new object();
            // Runs in the constructor, which returns once every stored event has been tried.
            TryRegisterEvents(GetEvents(true));
        }

        public IEventBu Create(string listenerName, IDictionary<string, string> criteria, string workflowInstanceKey, Uri callbackUrl, string callbackOperation)
        {
            var listener = GetListener(listenerName, true);
            if (listener == null)
            {
                throw new ArgumentException("Could not find a listener with the provided name among the registered listener plugins. ", "listenerName");
            }
            // The incoming pairs are copied into a Dictionary before EventBu clones them again.
            return new EventBu(listener, new Dictionary(criteria), _unitOfWorkFactory, workflowInstanceKey, callbackUrl, callbackOperation, _workflowService);
        }

        public IEnumerable<IEventBu> GetEvents()
        {
            return GetEvents(false);
        }

        public IEnumerable<IListenerView> GetListeners()
        {
            return _pluginRepository.ResolveAll<IListenerView>();
        }

        public void DeleteEvent(Guid id)
        {
            // Loads every stored wait to find one id. An unknown id is ignored, and the row is
            // deleted even if its listener is missing.
            var evt = GetEvents().FirstOrDefault(e => e.Id == id);
            if (evt != null)
            {
                evt.UnRegister();
            }
        }

        public IListenerView GetListener(string name)
        {
            return GetListener(name, false);
        }

        private IEnumerable<IEventBu> GetEvents(bool initializeListeners)
        {
            using (var unitOfWork = _unitOfWorkFactory.Create(false))
            {
                // A missing listener is passed as null; Register then throws and the startup path
                // deletes that wait.
                return unitOfWork.EventRepository.GetAll()
                    .Select(entity => new EventBu(GetListener(entity.ListenerName, initializeListeners), entity, _unitOfWorkFactory, _workflowService))
                    .ToList(); // to avoid deferred execution, so predicate will not be evaluated when listeners will not be initialized yet
            }
        }

        private IListenerView GetListener(string name, bool initialize)
        {
            var listeners = _pluginRepository.ResolveAll<IListenerView>();
            if (listeners == null)
            {
                return null;
            }
            var listener = listeners.FirstOrDefault(l => l.Name == name);
            if (listener != null)
            {
                if (initialize)
                {
                    // Behaviour should be moved to a factory that uses properties to create listeners
                    InitializeListenerIfNeeded(listener);
                }
            }
            return listener;
        }

        private void InitializeListenerIfNeeded(IListenerView listener)
        {
            // Double-checked: the cheap test skips the lock in the common case, and the test
            // inside the lock stops two threads initializing the same listener.
            if (listener.IsInitialized) // test outside the lock
            {
                return;
            }

            lock (_listenerInitializeLock)
            {
                Logger.LogInfoFormat("Is listener '{0}' initialized ? {1}", listener.Name, listener.IsInitialized);
                if (listener.IsInitialized)
                {
                    return;
                }

                // Passing Dictionary with MethodDispatching fails since Dictionary is a custom class and
                // may contain many more properties than the IDictionaryView interface contains. This means that,
                // the serialized Dictionary object on the external machine will differ from the one expected
                // and we will have a MethodDispatch exception.
                // Therefore, create a new dictionary for serialization purposes.
                var dictionaryView = new DictionaryAdapter(new Dictionary());
                var loggerFactoryView = new LoggerFactoryAdapter(LoggerHelper.LoggerFactory);

                Logger.LogInfoFormat("Start initializing listener '{0}'", listener.Name);
                listener.Initialize(loggerFactoryView, dictionaryView);
                Logger.LogInfoFormat("End initializing listener '{0}'", listener.Name);
            }
        }

        /// <summary>
        /// Tries to register each event in a separate task.
        /// This method blocks until every event has been tried.
        /// </summary>
        /// <param name="events">The list of events to register</param>
        private static void TryRegisterEvents(IEnumerable<IEventBu> events)
        {
            // Registrations run concurrently, so one slow or failing listener does not hold up
            // others; the loop itself does block until all have run.
            Parallel.ForEach(events, eventBu =>
            {
                try
                {
                    Logger.LogDebugFormat("Try register '{0}'", eventBu.WorkflowInstanceKey);
                    eventBu.Register();
                }
                catch (Exception ex)
                {
                    // A wait that cannot be registered at startup is dropped from the database
                    // instead of being kept for another attempt.
                    eventBu.UnRegister(); // Will delete event from database when there is an exception
                    Logger.LogWarnFormat("Failed to register event for listener {0} workflowInstanceKey {1} : {2}", eventBu.ListenerName, eventBu.WorkflowInstanceKey, ex);
                }
            });
        }

        private static readonly ILogger Logger = LoggerHelper.GetLogger(typeof(EventService));
    }
}
