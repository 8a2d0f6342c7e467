using ProjectBase.Data.EntityFramework;
using ProjectBase.Data.EntityFramework.Repository;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;

namespace Gateway.Data
{
    /// <summary>
    /// Repository that gives access to an entity store by providing EventHandler methods to interact with the underlying entity store.
    /// </summary>
    /// <typeparam name="T">Type of entity.</typeparam>
    /// <seealso cref="T:ProjectBase.Data.EntityFramework.Repository.IReadOnlyRepository{T}" />
    public class Repository<T> : BaseRepository<T> where T : class, IEntity
    {
        #region Members

        /// <summary>
        /// The context for this repository based on entity framework code first.
        /// </summary>
        private readonly DbContext _context;

        #endregion Members

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="Repository{T}" /> class.
        /// </summary>
        /// <param name="context">The context for the repository.</param>
        public Repository(DbContext context)
            : base(((IObjectContextAdapter)context).ObjectContext, MergeOption.NoTracking)
        {
            // The base class works on the ObjectContext with NoTracking, so entities it returns
            // are detached and changes to them are not saved by the context on their own.
            _context = context;
        }

        #endregion Constructors
    }
}
