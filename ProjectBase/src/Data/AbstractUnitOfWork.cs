namespace ProjectBase.Data.EntityFramework
{
    using System;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Core;
    using System.Data.Entity.Core.Objects;
    using System.Linq;
    using ProjectBase.Data.Exceptions;
    using ProjectBase.Tools.Logging.BitFactory;

    /// <summary>
    /// Groups the changes of repositories sharing one ObjectContext: Commit stores them, Dispose
    /// without Commit keeps nothing. Entities committed are marked Persisted, or Deleted.
    /// </summary>
    public abstract class AbstractUnitOfWork : IDisposable
    {
        private readonly ObjectContext _objectContext;
        private readonly BitFactoryLoggerAdapter _logger;
        private DbTransaction _transaction;
        private bool _disposed;

        protected AbstractUnitOfWork(ObjectContext objectContext, bool beginTransaction, BitFactoryLoggerAdapter logger)
        {
            _objectContext = objectContext;
            _logger = logger;
            if (beginTransaction)
            {
                BeginTransaction();
            }
        }

        /// <summary>
        /// Opens a transaction that Commit commits; reads and writes of this unit of work run in it.
        /// </summary>
        public void BeginTransaction()
        {
            try
            {
                _objectContext.Connection.Open();
                _transaction = _objectContext.Connection.BeginTransaction();
            }
            catch (EntityException e)
            {
                throw new DataException("Could not open a transaction on the database.", e);
            }
        }

        /// <summary>
        /// Pushes the changes to the database; an update or delete finding no row throws
        /// ConcurrencyException and nothing is kept.
        /// </summary>
        public void Commit()
        {
            var changed = _objectContext.ObjectStateManager
                .GetObjectStateEntries(EntityState.Added | EntityState.Modified | EntityState.Deleted)
                .Where(e => e.Entity is IEntity)
                .Select(e => new { Entity = (IEntity)e.Entity, State = e.State == EntityState.Deleted ? EEntityState.Deleted : EEntityState.Persisted })
                .ToList();
            try
            {
                _objectContext.SaveChanges();
                if (_transaction != null)
                {
                    _transaction.Commit();
                    _transaction.Dispose();
                    _transaction = null;
                }
            }
            catch (OptimisticConcurrencyException e)
            {
                throw new ConcurrencyException("No row was found to update or delete.", e);
            }

            changed.ForEach(c => c.Entity.ChangeState(c.State));
            _logger.LogDebug(string.Format("{0} change(s) committed.", changed.Count));
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            if (_transaction != null)
            {
                _transaction.Dispose();
            }

            _objectContext.Dispose();
        }
    }
}
