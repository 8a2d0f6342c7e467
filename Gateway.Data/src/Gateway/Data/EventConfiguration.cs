using Gateway.Core;

namespace Gateway.Data
{
    /// <summary>
    /// Provides all mapping information to specify how Event entity will map to the database using Entity Framework Code First.
    /// </summary>
    internal class EventConfiguration : EntityConfiguration<Event>
    {
        #region Constructors & Destructors
        /// <summary>
        /// Initializes a new instance of the <see cref="EventConfiguration"/> class.
        /// </summary>
        /// <param name="schema">The database schema into which the entity class should be mapped.</param>
        public EventConfiguration(string schema)
            : base("Events", schema)
        {
        }

        #endregion
    }
}
