using Gateway.Core;
using System.Data.Entity;

namespace Gateway.Data
{
    /// <summary>
    /// Gateway library code first entity framework context that enables Gateway library to connect and interact with underlying database.
    /// </summary>
    public class GatewayContext : DbContext
    {
        #region Members

        /// <summary>
        /// Database schema.
        /// </summary>
        private const string DatabaseSchema = "gtw";

        #endregion Members

        #region Properties

        /// <summary>
        /// Gets or sets the events table.
        /// </summary>
        /// <value>
        /// The events table.
        /// </value>
        public DbSet<Event> Events { get; set; }

        /// <summary>
        /// Gets or sets the agents table.
        /// </summary>
        /// <value>
        /// The agents table.
        /// </value>
        public DbSet<Agent> Agents { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="GatewayContext" /> class.
        /// </summary>
        public GatewayContext()
            : base("GatewayContext")
        {
        }

        #endregion Constructors

        /// <summary>
        /// This method is called when the model for a derived context has been initialized, but
        /// before the model has been locked down and used to initialize the context.  The default
        /// implementation of this method does nothing, but it can be overridden in a derived class
        /// such that the model can be further configured before it is locked down.
        /// </summary>
        /// <param name="modelBuilder">The builder that defines the model for the context being created.</param>
        /// <remarks>
        /// Typically, this method is called only once when the first instance of a derived context
        /// is created.  The model for that context is then cached and is for all further instances of
        /// the context in the app domain.  This caching can be disabled by setting the ModelCaching
        /// property on the given ModelBuidler, but note that this can seriously degrade performance.
        /// More control over caching is provided through use of the DbModelBuilder and DbContextFactory
        /// classes directly.
        /// </remarks>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // All three tables share the single schema constant, which has to agree with the
            // "gtw." prefix the migrations hard-code.
            modelBuilder.Configurations.Add(new EventConfiguration(DatabaseSchema));
            modelBuilder.Configurations.Add(new AgentConfiguration(DatabaseSchema));
            // Notification gets a mapping here although no DbSet exposes it, so it is reachable
            // only through a repository or Set call.
            modelBuilder.Configurations.Add(new NotificationConfiguration(DatabaseSchema));

            // The base call runs last; it adds nothing by default, so this order only matters if
            // the base class changes.
            base.OnModelCreating(modelBuilder);
        }
    }
}
