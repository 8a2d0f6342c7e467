using Gateway.Core;

namespace Gateway.Data
{
    /// <summary>
    /// Provides all mapping information to specify how Agent entity will map to the database using Entity Framework Code First.
    /// </summary>
    internal class AgentConfiguration : EntityConfiguration<Agent>
    {
        #region Constructors & Destructors
        /// <summary>
        /// Initializes a new instance of the <see cref="AgentConfiguration"/> class.
        /// </summary>
        /// <param name="schema">The database schema into which the entity class should be mapped.</param>
        public AgentConfiguration(string schema)
            : base("Agents", schema)
        {
        }

        #endregion
    }
}
