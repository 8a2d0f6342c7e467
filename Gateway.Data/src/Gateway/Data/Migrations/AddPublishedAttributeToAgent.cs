/*
 * Adds the IsPublished flag to gtw.Agents as a non-nullable bit column and drops it on downgrade,
 * with the usual migration metadata read from constants and the class's resource file.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Gateway.Data.Migrations
{
    public sealed class AddPublishedAttributeToAgent : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            // Because nullable is false, the column accepts no nulls, so every agent row must
            // carry a value.
            AddColumn("gtw.Agents", "IsPublished", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("gtw.Agents", "IsPublished");
        }

        string IMigrationMetadata.Id
        {
            get { return "201401211355312_AddPublishedAttributeToAgent"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(AddPublishedAttributeToAgent));
    }
}
