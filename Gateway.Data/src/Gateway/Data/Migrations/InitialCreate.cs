/*
 * First migration: creates the gtw.Events table with a Guid primary key and nullable string
 * ParentId and Event columns.
 */
namespace Gateway.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class InitialCreate : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager( typeof( InitialCreate ) );

        string IMigrationMetadata.Id
        {
            // This is the earliest timestamp among the migrations, so it runs first and later ones
            // such as AddWorkflowInstanceKey can alter gtw.Events.
            get { return "201312241558406_InitialCreate"; }
        }

        string IMigrationMetadata.Source
        {
            // Source is left null; only the Target snapshot is supplied, read from embedded
            // resources.
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString( "Target" ); }
        }

        public override void Up()
        {
            CreateTable(
                "gtw.Events",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        ParentId = c.String(),
                        Event = c.String(),
                    })
                .PrimaryKey(t => t.ID);
            
        }
        
        public override void Down()
        {
            DropTable("gtw.Events");
        }
    }
}
