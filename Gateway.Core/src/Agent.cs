/*
 * Defines a persistable agent record, reached at a root URL, that implements IEntity so a
 * ProjectBase data layer can track its entity state and cache state. Outside code gets instances
 * only through Create, which checks the arguments, assigns a fresh Guid and starts both states at
 * New, with the agent marked not up and not published.
 */
using System;
using ProjectBase.Data.EntityFramework;

namespace Gateway.Core
{
    public class Agent : IEntity
    {
        private EEntityState _entityState;

        private EEntityCacheState _entityCacheState;

        /// <summary>
        /// Private so callers must go through Create, which is what sets the starting states and
        /// the ID.
        /// </summary>
        private Agent()
        {
        }

        public Guid ID { get; set; }

        public string RootUrl { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public bool IsUp { get; set; }

        public bool IsPublished { get; set; }

        public static Agent Create(string name, string version, Uri rootUrl)
        {
            // The checks run in this order, so a null rootUrl is reported before an empty name or
            // version; a null or empty name or version raises ArgumentException naming that
            // parameter.
            if (rootUrl == null)
            {
                throw new ArgumentNullException("rootUrl");
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("This parameter cannot be null or empty.", "name");
            }

            if (string.IsNullOrEmpty(version))
            {
                throw new ArgumentException("This parameter cannot be null or empty.", "version");
            }

            var agent = new Agent();
            agent._entityState = EEntityState.New;
            agent._entityCacheState = EEntityCacheState.New;
            agent.ID = Guid.NewGuid();
            agent.Name = name;
            agent.Version = version;
            agent.RootUrl = rootUrl.ToString();
            agent.IsUp = false;
            agent.IsPublished = false;

            return agent;
        }

        #region IEntity implementation

        public EEntityCacheState CacheState
        {
            get { return _entityCacheState; }
        }

        /// <summary>
        /// ChangeCacheState and ChangeState just overwrite the stored value, with no check on which
        /// transition is being made.
        /// </summary>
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

        #endregion
    }
}
