/*
 * Migrations configuration for GatewayContext: only explicit, code-based migrations are applied,
 * and Seed adds no data.
 */
namespace Gateway.Data.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Linq;
    
    /// <summary>
    /// The config.
    /// </summary>
    internal sealed class Configuration : DbMigrationsConfiguration<GatewayContext>
    {
        private readonly bool _pendingMigrations;

        public Configuration()
        {
            this.AutomaticMigrationsEnabled = false;
            // Builds a migrator over this configuration at construction and records whether any
            // migrations are still pending.
            _pendingMigrations = new DbMigrator( this ).GetPendingMigrations().Any();
        }

        protected override void Seed( GatewayContext context )
        {
        }
    }
}
