/*
 * Entity Framework migration that creates the gtw.Agents table, keyed by a non-nullable Guid ID,
 * and drops the table again on rollback.
 */
namespace Gateway.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class AddAgent : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager( typeof( AddAgent ) );

        string IMigrationMetadata.Id
        {
            // The timestamp leading the Id orders this migration after InitialCreate and
            // AddWorkflowInstanceKey, whose Ids are earlier.
            get { return "201401141533113_AddAgent"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            // The model snapshot after this migration is read from this class's embedded resources
            // under the key Target.
            get { return Resources.GetString( "Target" ); }
        }

        public override void Up()
        {
            // Name and the three URL columns are nullable strings; only ID and IsConnected are
            // required.
            CreateTable(
                "gtw.Agents",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        Name = c.String(),
                        SubmitUrl = c.String(),
                        CancelUrl = c.String(),
                        ConnectedUrl = c.String(),
                        IsConnected = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.ID);
            
        }
        
        public override void Down()
        {
            DropTable("gtw.Agents");
        }
    }
}
