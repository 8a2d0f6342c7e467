/*
 * Defines a notification record that is both an IEntity, with tracked entity and cache states, and
 * an INotification. Create only sets both states to New; unlike the Guid-keyed records, the long
 * ID is not assigned here and stays 0 until something else sets it.
 */
using System;
using ProjectBase.Data.EntityFramework;
using ProjectBase.Notification;

namespace Gateway.Core
{
    public class Notification : IEntity, INotification
    {
        private EEntityState _entityState;
        private EEntityCacheState _entityCacheState;

        private Notification()
        {
        }

        public static Notification Create()
        {
            var notification  = new Notification();
            notification._entityState = EEntityState.New;
            notification._entityCacheState = EEntityCacheState.New;

            return notification;
        }

        public long ID { get; set; }

        public string Name { get; set; }

        public object NotificationObject { get; set; }

        public string Notif { get; set; }

        public EEntityCacheState CacheState
        {
            get { return _entityCacheState; }
        }

        public void ChangeCacheState(EEntityCacheState state)
        {
            _entityCacheState = state;
        }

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

        /// <summary>
        /// Shows only ID and Name; for example, ID 7 with Name "Started" gives "Id: 7, Name:
        /// Started", and a null Name formats as empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Id: {0}, Name: {1}", this.ID, this.Name);
        }
    }
}
