/*
 * Unit of work over a GatewayContext that exposes event, agent and notification repositories. The
 * constructor passes the context's underlying ObjectContext, the transaction flag and a logger to
 * AbstractUnitOfWork. All three repositories are built over that same context, so work done
 * through them shares one context.
 */
namespace Gateway.Data
{
    using System;

    using ProjectBase.Data.EntityFramework;
    using ProjectBase.Tools.Logging;
    using ProjectBase.Tools.Logging.BitFactory;

    using ProjectBase.Tools.Logging.Wrapper;

    public class UnitOfWork : AbstractUnitOfWork, IUnitOfWork
    {
        private readonly Lazy<EventRepository> _eventRepository;
        private readonly Lazy<AgentRepository> _agentRepository;
        private readonly Lazy<NotificationRepository> _notificationRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitOfWork"/> class. 
        /// </summary>
        /// <param name="context">The <see cref="GatewayContext"/>.</param>
        /// <param name="beginTransaction">true to call <see cref="AbstractUnitOfWork.BeginTransaction()"/>.</param>
        public UnitOfWork( GatewayContext context, bool beginTransaction, ILoggerFactory loggerFactory )
            : base( ((System.Data.Entity.Infrastructure.IObjectContextAdapter)context).ObjectContext, beginTransaction, new BitFactoryLoggerAdapter( loggerFactory.GetLogger( typeof( UnitOfWork ) ) ) )
        {
            // Each Lazy creates its repository on first property access and returns that one
            // instance afterwards, so an unused repository is never constructed.
            _eventRepository = new Lazy<EventRepository>( () => new EventRepository( context ) );
            _agentRepository = new Lazy<AgentRepository>( () => new AgentRepository( context ) );
            _notificationRepository = new Lazy<NotificationRepository>( () => new NotificationRepository( context ) );
        }

        #region Detail de l'implémentation

        /// <summary>
        /// Gets the event repository.
        /// </summary>
        /// <value>
        /// The event repository.
        /// </value>
        public IEventRepository EventRepository
        {
            // Repeated reads return the same EventRepository for the lifetime of this unit of
            // work.
            get { return _eventRepository.Value; }
        }

        public IAgentRepository AgentRepository
        {
            get { return _agentRepository.Value; }
        }

        public INotificationRepository NotificationRepository
        {
            // The notification repository serializes on Save and deserializes on reads, unlike the
            // other two.
            get { return _notificationRepository.Value; }
        }
        #endregion
    }
}
