/*
 * Adds a nullable CallbackUrl text column to gtw.Events, the schema and table that GatewayContext
 * maps the Event entity to, with Down dropping it again.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Gateway.Data.Migrations
{
    public sealed class AddCallbackUrl : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn("gtw.Events", "CallbackUrl", c => c.String());
        }
        
        public override void Down()
        {
            // Dropping the column discards every stored callback URL; re-running Up brings it back
            // empty.
            DropColumn("gtw.Events", "CallbackUrl");
        }

        string IMigrationMetadata.Id
        {
            get { return "201401271645385_AddCallbackUrl"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(AddCallbackUrl));
    }
}
