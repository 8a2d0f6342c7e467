using ProjectBase.Data.EntityFramework;
using System;
using System.Data.Entity.ModelConfiguration;
using System.Linq.Expressions;

namespace Gateway.Data
{
    /// <summary>
    /// Base configuration class that should be inherited by all entity configuration classes within this project.
    /// </summary>
    /// <typeparam name="T">The type of entity.</typeparam>
    public abstract class EntityConfiguration<T> : EntityTypeConfiguration<T> where T : class, IEntity
    {
        #region Methods protected

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityConfiguration{T}"/> class.
        /// </summary>
        /// <param name="tableName">The name of the corresponding table in the database.</param>
        /// <param name="schema">The name of the schema.</param>
        protected EntityConfiguration(string tableName, string schema)
        {
            // Both checks run before any mapping, so a blank name fails at model build rather than
            // producing a table with no name or schema.
            if(string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentException("This argument can't be null or empty.", "tableName");
            }

            if(string.IsNullOrEmpty(schema))
            {
                throw new ArgumentException("This argument can't be null or empty.", "schema");
            }

            // The schema comes from the caller; every derived configuration passes the same value
            // so all tables land in one schema.
            this.ToTable(tableName, schema);

            // ignores properties that don't get mapped into database
            this.Ignore(t => t.CacheState);
            // These members hold runtime state only; mapping them would add columns the migrations
            // never create.
            this.Ignore(t => t.EntityState);
            this.Ignore(t => t.LastStateNotPersisted);
            this.Ignore(t => t.LastStateNotPersistedMessage);
        }

        #endregion
    }
}
