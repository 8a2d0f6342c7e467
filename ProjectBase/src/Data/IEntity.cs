namespace ProjectBase.Data.EntityFramework
{
    /// <summary>
    /// Where an entity stands against the database: New until it is stored.
    /// </summary>
    public enum EEntityState
    {
        New,
        Persisted,
        Deleted
    }

    /// <summary>
    /// Where an entity stands against a cache.
    /// </summary>
    public enum EEntityCacheState
    {
        New,
        Cached
    }

    /// <summary>
    /// An entity that the repositories store.
    /// </summary>
    public interface IEntity
    {
        EEntityState EntityState { get; }

        EEntityCacheState CacheState { get; }

        bool LastStateNotPersisted { get; }

        string LastStateNotPersistedMessage { get; }

        void ChangeState(EEntityState state);
    }
}
