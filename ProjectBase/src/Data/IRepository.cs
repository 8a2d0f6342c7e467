namespace ProjectBase.Data.EntityFramework.Repository
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;

    /// <summary>
    /// Reads entities of one type; every result is read at once, so it outlives its unit of work.
    /// </summary>
    public interface IReadOnlyRepository<T> where T : class, IEntity
    {
        IEnumerable<T> GetAll(params Expression<Func<T, object>>[] subSelector);

        IEnumerable<T> Query(Expression<Func<T, bool>> filter, params Expression<Func<T, object>>[] subSelector);

        T GetFirstOrDefault(Expression<Func<T, bool>> filter, params Expression<Func<T, object>>[] subSelector);
    }

    /// <summary>
    /// Reads and writes entities of one type; writes reach the database at the unit of work's commit.
    /// </summary>
    public interface IRepository<T> : IReadOnlyRepository<T> where T : class, IEntity
    {
        void Save(T entity);

        void Delete(T entity);
    }
}
