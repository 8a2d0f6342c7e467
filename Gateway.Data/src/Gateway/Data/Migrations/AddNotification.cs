/*
 * Creates the gtw.Notifications table on upgrade and drops it with all its rows on downgrade. The
 * Id, together with the model read from the Target resource, is what Entity Framework records in
 * its migration history for this step.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Gateway.Data.Migrations
{
    public sealed class AddNotification : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            CreateTable(
                "gtw.Notifications",
                c => new
                {
                    ID = c.Long(nullable: false, identity: true),
                    AgentID = c.String(),
                    NotificationObject = c.String(),
                })
                .PrimaryKey(t => t.ID);
        }

        public override void Down()
        {
            DropTable("gtw.Notifications");
        }

        string IMigrationMetadata.Id
        {
            get { return "201401211331212_AddNotification"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(AddNotification));
    }
}
