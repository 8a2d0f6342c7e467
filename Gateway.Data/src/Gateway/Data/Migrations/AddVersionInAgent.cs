/*
 * Adds a nullable Version text column to gtw.Agents and drops it again on downgrade.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Gateway.Data.Migrations
{
    public sealed class AddVersionInAgent : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn("gtw.Agents", "Version", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("gtw.Agents", "Version");
        }

        string IMigrationMetadata.Id
        {
            get { return "201403111728153_AddVersionInAgent"; }
        }

        string IMigrationMetadata.Source
        {
            // Source is left null; only Target is supplied as model data.
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            // Target is read from the resource file bound to this class through the
            // ResourceManager field below, under the key Target.
            get { return Resources.GetString("Target"); }
        }

        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(AddVersionInAgent));
    }
}
