/*
 * Wraps one stored listener wait as a Core.Event record. Register builds a live Event whose
 * callback is Callback, hands it to the listener, and saves a new record with its criteria as XML.
 * Callback resumes the workflow at the stored URL and operation, then deletes the record.
 * UnRegister detaches the event from the listener and deletes the record. _evt holds the live
 * event, is set by Register, and is what IsRegistered tests.
 */
using System;
using System.Collections.Generic;
using Gateway.Data;
using Gateway.Listening.HostViews;
using Gateway.Plugin.Common;
using Gateway.Plugin.Common.HostViews;
using Gateway.Plugin.Common.ViewAdapters;
using Gateway.WorkflowService;
using ProjectBase.Configuration;
using ProjectBase.Data;
using ProjectBase.Data.EntityFramework;
using ProjectBase.Data.EntityFramework.Repository;
using ProjectBase.Data.Exceptions;
using ProjectBase.Logging;
using ProjectBase.Tools.Logging.Wrapper;
using ProjectBase.Utils;

namespace Gateway.Business.Listening
{
    internal class EventBu : IEventBu
    {
        private readonly Core.Event _entity;
        private readonly IUnitOfWorkFactory _unitOfWorkFactory;
        private readonly IListenerView _listener;
        private readonly ILoggerFactoryView _loggerFactoryView;
        private readonly IWorkflowService _workflowService;
        /// <summary>
        /// Null until Register builds it; nothing here sets it back to null, so after UnRegister
        /// IsRegistered stays true.
        /// </summary>
        private Event _evt;

        public EventBu(IListenerView listener, Dictionary criteria, IUnitOfWorkFactory unitOfWorkFactory, string workflowInstanceKey, Uri callbackUrl, string callbackOperation, IWorkflowService workflowService)
            : this(listener, CreateEvent(listener.Name, workflowInstanceKey, callbackUrl, callbackOperation), unitOfWorkFactory, workflowService)
        {
            // Runs after the chained constructor, so it replaces the criteria that constructor
            // derived from the new entity with one built from the caller's dictionary.
            CreateCriteria(criteria);
        }

        public EventBu(IListenerView listener, Core.Event entity, IUnitOfWorkFactory unitOfWorkFactory, IWorkflowService workflowService)
        {
            _listener = listener;
            _entity = entity;
            _unitOfWorkFactory = unitOfWorkFactory;
            _workflowService = workflowService;
            _loggerFactoryView = new LoggerFactoryAdapter(LoggerHelper.LoggerFactory);

            // A stored record keeps its criteria as XML; a null value becomes an empty Dictionary
            // through CreateCriteria.
            CreateCriteria(entity.Criteria == null ? null : XmlHelper.Value.Deserialize(entity.Criteria));
        }

        public Guid Id { get { return _entity.ID; } }

        public string ListenerName { get { return _entity.ListenerName; } }

        public string WorkflowInstanceKey { get { return _entity.WorkflowInstanceKey; } }

        public Dictionary Criteria { get; private set; }

        public bool IsRegistered { get { return _evt != null; } }

        public void Register()
        {
            if (IsRegistered)
            {
                throw new InvalidOperationException("Event already registered");
            }
            if (_listener == null)
            {
                throw new InvalidOperationException("Listener is null");
            }

            // Did not want to do this here
            if (!_listener.IsInitialized)
            {
                throw new InvalidOperationException(string.Format("Listener {0} not initialized", _listener.Name));
            }

            // The event is assigned after the listener checks, so a failed check leaves the wait
            // unregistered and Register can be called again.
            _evt = new Event(_loggerFactoryView, Callback, _entity.WorkflowInstanceKey, new DictionaryAdapter(Criteria));
            _listener.RegisterEvent(WorkflowInstanceKey, _evt);

            // Only a New entity gets its criteria written and is stored here; a stored one
            // returns without any save.
            if (_entity.EntityState != EEntityState.New)
            {
                // create has not been called because event already exists
                return;
            }

            // Written just before the save, so the second constructor can rebuild Criteria when
            // the record is loaded again.
            _entity.Criteria = XmlHelper.Value.Serialize(Criteria, false);
            using (var unitOfWork = _unitOfWorkFactory.Create(true))
            {
                unitOfWork.EventRepository.Save(_entity);
                unitOfWork.Commit();
            }
        }

        /// <summary>
        /// The listener is detached only when registered, but the record is deleted either way, so
        /// failed registrations are also removed from storage.
        /// </summary>
        public void UnRegister()
        {
            if (IsRegistered && _listener != null)
            {
                _listener.UnRegisterEvent(WorkflowInstanceKey, _evt);
            }
            DeleteEvent();
        }

        private void DeleteEvent()
        {
            try
            {
                using (var unitOfWork = _unitOfWorkFactory.Create(true))
                {
                    unitOfWork.EventRepository.Delete(_entity);
                    unitOfWork.Commit();
                }
            }
            catch (ConcurrencyException)
            {
                using (var unitOfWork = _unitOfWorkFactory.Create(false))
                {
                    var existing = unitOfWork.EventRepository.GetFirstOrDefault(evt => evt.ID == Id);
                    if (existing == null) return; // We do not want this exception to be thrown
                }
                throw;
            }
        }

        /// <summary>
        /// Returns true after a resume, or after unregistering a workflow that is completed or has
        /// a different version. Any other exception returns false and leaves the record stored. An
        /// exception thrown by DeleteEvent after a successful resume also ends in the general
        /// catch.
        /// </summary>
        private bool Callback(IDictionaryView dictionaryView, string workflowInstanceKey)
        {
            try
            {
                using (var workflowClient = _workflowService.CreateClient(new Uri(_entity.CallbackUrl)))
                {
                    // The view is copied into a Dictionary before it is passed to the workflow
                    // client.
                    workflowClient.Resume(new ViewToDictionaryAdapter(dictionaryView), workflowInstanceKey, _entity.CallbackOperation);
                }

                DeleteEvent();
            }
            catch (InstanceNotFoundException)
            {
                Logger.LogWarnFormat("Workflow '{0}' has been completed. Cannot resume it => unregister event", workflowInstanceKey);
                UnRegister();
            }
            catch (WorkflowVersionMismatchException)
            {
                Logger.LogWarnFormat("Workflow '{0}' has not the same version as the hosted workflow. Cannot resume it => unregister event.", workflowInstanceKey);
                UnRegister();
            }
            catch (Exception ex)
            {
                Logger.LogWarnFormat("Error occured while resuming workflow '{0}'. Return false so Callback will be retried. Error : {1}", workflowInstanceKey, ex.Message);
                return false;
            }
            return true;
        }

        private static Core.Event CreateEvent(string listenerName, string workflowInstanceKey, Uri callbackUrl, string callbackOperation)
        {
            var evt = Core.Event.Create();
            evt.ListenerName = listenerName;
            evt.WorkflowInstanceKey = workflowInstanceKey;
            // Stored as a string; Callback turns it back into a Uri for each resume.
            evt.CallbackUrl = callbackUrl.AbsoluteUri;
            evt.CallbackOperation = callbackOperation;
            return evt;
        }

        private void CreateCriteria(Dictionary criteria)
        {
            // Because of the "as" cast, Criteria becomes null if Clone returns something other
            // than a Dictionary.
            Criteria = criteria == null ? new Dictionary() : criteria.Clone() as Dictionary;
        }

        private static readonly ILogger Logger = LoggerHelper.GetLogger(typeof(EventBu));

        /// <summary>
        /// Shared by all instances and built on first use by serialize or deserialize.
        /// </summary>
        private static readonly Lazy<XmlHelper<Dictionary>> XmlHelper = new Lazy<XmlHelper<Dictionary>>(() => new XmlHelper<Dictionary>());
    }
}
