/*
 * Defines an event record that implements IEntity so its entity and cache states can be tracked,
 * holding listener, criteria, workflow instance key and callback fields. Create gives it a new
 * Guid and sets both states to New; every string property is left null for the caller to fill in
 * afterwards.
 */
using System;
using ProjectBase.Data.EntityFramework;

namespace Gateway.Core
{
    public class Event : IEntity
    {
        private EEntityState _entityState;

        private EEntityCacheState _entityCacheState;

        public Guid ID { get; set; }

        public string ListenerName { get; set; }

        public string Criteria { get; set; }

        public string WorkflowInstanceKey { get; set; }

        public string CallbackUrl { get; set; }

        public string CallbackOperation { get; set; }

        /// <summary>
        /// Private so outside code can only use Create; an instance built here directly would keep
        /// both states at the enum default instead of an explicit New.
        /// </summary>
        private Event()
        {
        }

        public static Event Create()
        {
            Event @event = new Event();
            @event._entityState = EEntityState.New;
            @event._entityCacheState = EEntityCacheState.New;
            @event.ID = Guid.NewGuid();

            return @event;
        }

        #region IEntity implementation

        public EEntityCacheState CacheState
        {
            get { return _entityCacheState; }
        }

        public void ChangeCacheState(EEntityCacheState state)
        {
            _entityCacheState = state;
        }

        /// <summary>
        /// Overwrites the entity state with no check on the transition; the ID and other properties
        /// are untouched.
        /// </summary>
        public void ChangeState(EEntityState state)
        {
            _entityState = state;
        }

        public EEntityState EntityState
        {
            get { return _entityState; }
        }

        public bool LastStateNotPersisted
        {
            get { throw new NotImplementedException(); }
        }

        public string LastStateNotPersistedMessage
        {
            get { throw new NotImplementedException(); }
        }

        #endregion
    }
}
