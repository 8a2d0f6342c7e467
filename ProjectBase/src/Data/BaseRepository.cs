/*
 * Reads and writes entities of one type through an ObjectContext shared with a unit of work. Each
 * read builds an ObjectSet query with the configured MergeOption and the requested Include paths,
 * runs it at once and marks every loaded entity Persisted. Save and Delete only change what the
 * context tracks; nothing reaches the database until SaveChanges runs on that context.
 */
namespace ProjectBase.Data.EntityFramework.Repository
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.Entity.Core.Objects;
    using System.Linq;
    using System.Linq.Expressions;

    /// <summary>
    /// Repository over an ObjectContext: New entities are inserted, others updated, at the commit of
    /// the unit of work that shares the context. Entities read are marked Persisted.
    /// </summary>
    public class BaseRepository<T> : IRepository<T> where T : class, IEntity
    {
        private readonly ObjectContext _objectContext;
        private readonly MergeOption _mergeOption;

        public BaseRepository(ObjectContext objectContext, MergeOption mergeOption)
        {
            _objectContext = objectContext;
            _mergeOption = mergeOption;
        }

        public virtual IEnumerable<T> GetAll(params Expression<Func<T, object>>[] subSelector)
        {
            return Load(CreateQuery(subSelector));
        }

        public virtual IEnumerable<T> Query(Expression<Func<T, bool>> filter, params Expression<Func<T, object>>[] subSelector)
        {
            return Load(CreateQuery(subSelector).Where(filter));
        }

        /// <summary>
        /// Take(1) lets the database return at most one row; that entity is still marked Persisted
        /// through Load.
        /// </summary>
        public virtual T GetFirstOrDefault(Expression<Func<T, bool>> filter, params Expression<Func<T, object>>[] subSelector)
        {
            return Load(CreateQuery(subSelector).Where(filter).Take(1)).FirstOrDefault();
        }

        public virtual void Save(T entity)
        {
            // A New entity is added, so SaveChanges inserts it.
            if (entity.EntityState == EEntityState.New)
            {
                _objectContext.CreateObjectSet<T>().AddObject(entity);
                return;
            }

            // Any other entity is attached if it isn't tracked, then marked Modified, so
            // SaveChanges writes all of its properties.
            Attach(entity);
            _objectContext.ObjectStateManager.ChangeObjectState(entity, EntityState.Modified);
        }

        public virtual void Delete(T entity)
        {
            // DeleteObject needs a tracked entity, so a detached one is attached first.
            Attach(entity);
            _objectContext.DeleteObject(entity);
        }

        private IQueryable<T> CreateQuery(Expression<Func<T, object>>[] subSelector)
        {
            ObjectSet<T> set = _objectContext.CreateObjectSet<T>();
            set.MergeOption = _mergeOption;
            IQueryable<T> query = set;
            // Each path adds one Include, so a call with no selectors loads only the entities
            // themselves.
            foreach (var path in subSelector)
            {
                query = query.Include(path);
            }

            return query;
        }

        private static List<T> Load(IQueryable<T> query)
        {
            // ToList runs the query once, now, so the caller gets a filled list and not a deferred
            // query.
            var entities = query.ToList();
            entities.ForEach(e => e.ChangeState(EEntityState.Persisted));
            return entities;
        }

        private void Attach(T entity)
        {
            ObjectStateEntry entry;
            // Attaching an instance the context already tracks would throw, so it is attached only
            // when it has no state entry.
            if (!_objectContext.ObjectStateManager.TryGetObjectStateEntry(entity, out entry))
            {
                _objectContext.CreateObjectSet<T>().Attach(entity);
            }
        }
    }
}
