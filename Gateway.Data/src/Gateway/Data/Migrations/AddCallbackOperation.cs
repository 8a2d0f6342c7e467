/*
 * Adds a nullable text column CallbackOperation to the gtw.Events table and removes it again on
 * downgrade; Entity Framework migrations run Up when moving forward past this Id and Down when
 * rolling back.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Gateway.Data.Migrations
{
    public sealed class AddCallbackOperation : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            // Existing event rows get null here, since the column is nullable.
            AddColumn("gtw.Events", "CallbackOperation", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("gtw.Events", "CallbackOperation");
        }

        string IMigrationMetadata.Id
        {
            get { return "201402071453101_AddCallbackOperation"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(AddCallbackOperation));
    }
}
