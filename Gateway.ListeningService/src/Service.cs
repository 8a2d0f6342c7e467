using Gateway.DependencyInjection;
using Gateway.Business.Listening;
using ProjectBase.Logging;
using Gateway.ListeningService.Model;
using Gateway.Listening.HostViews;
using ServiceStack.ServiceInterface;

using System;
using System.Linq;

namespace Gateway.ListeningService
{
    public class Service : global::ServiceStack.ServiceInterface.Service
    {
        private static readonly ProjectBase.Tools.Logging.Wrapper.ILogger Logger = LoggerHelper.GetLogger(typeof(Service));
        private IContainer _container;

        private IEventService _eventService;

        /// <summary>
        /// Initializes a new instance of the Service class.
        /// </summary>
        /// <exception cref="InvalidOperationException">The container cannot be resolved.</exception>
        public Service()
        {
            IContainer container = TryResolve<IContainer>();

            if (container == null)
                throw new InvalidOperationException("Could not resolve the container. Check your configuration.");

            Init(container);
        }

        /// <summary>
        /// Initializes a new instance of the Service class.
        /// </summary>
        /// <param name="container"><see cref="IContainer"/> to use.</param>
        /// <exception cref="ArgumentNullException"><paramref name="container"/> is <see langword="null" />.</exception>
        public Service(IContainer container)
        {
            if (container == null)
                throw new ArgumentNullException("container");

            Init(container);
        }

        /// <summary>
        /// Gathers a list of all registered listeners.
        /// </summary>
        /// <returns>List of all registered listeners</returns>
        public object Get(Listeners request)
        {
            return _eventService.GetListeners().Select(CreateListener);
        }
        
        /// <summary>
        /// Gets a registered listener by its name.
        /// </summary>
        /// <returns>The registered listener</returns>
        public object Get(Listener request)
        {
            return CreateListener(_eventService.GetListener(request.Name));
        }

        /// <summary>
        /// Gathers a list of all pending events.
        /// </summary>
        /// <returns>List of all pending events</returns>
        public object Get(Events request)
        {
            return _eventService.GetEvents().Select(CreateEvent);
        }

        /// <summary>
        /// Registeres a new event.
        /// </summary>
        /// <returns>A unique Id of the new event</returns>
        public object Post(NewEvent evt)
        {
            var eventBu = _eventService.Create(evt.ListenerName, evt.Criteria, evt.WorkflowInstanceKey, new Uri(evt.CallbackUrl), evt.CallbackOperation);
            eventBu.Register();
 
            return new NewEventResponse { Id = eventBu.Id.ToString() };
        }

        /// <summary>
        /// Deletes an event from listener.
        /// </summary>
        public void Delete(ListeningService.Model.Event evt)
        {
            _eventService.DeleteEvent(Guid.Parse(evt.Id));
        }

        private static Model.Listener CreateListener(IListenerView listener)
        {
            try
            {
                return listener != null
                    ? new ListeningService.Model.Listener {Name = listener.Name, Description = listener.Description}
                    : null;
            } catch(Exception ex)
            {
                Logger.LogWarnFormat("Invalid listener => skip : {0}", ex);
                return null;
            }
        }

        private static ListeningService.Model.Event CreateEvent(IEventBu evt)
        {
            return evt != null ? new Model.Event
            {
                Id = evt.Id.ToString(),
                ListenerName = evt.ListenerName,
                WorkflowInstanceKey = evt.WorkflowInstanceKey,
                Criteria = evt.Criteria
            } : null;
        }
        
        private void Init(IContainer container)
        {
            _container = container;
            _eventService = _container.Resolve<IEventService>();
        }
    }
}
