/*
 * Migration that adds a nullable string WorkflowInstanceKey column to gtw.Events and removes it on
 * rollback.
 */
namespace Gateway.Data.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed class AddWorkflowInstanceKey : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager( typeof( AddWorkflowInstanceKey ) );

        string IMigrationMetadata.Id
        {
            // This timestamp falls between InitialCreate and AddAgent, so the column is added only
            // after gtw.Events has been created.
            get { return "201401030752259_AddWorkflowInstanceKey"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString( "Target" ); }
        }

        public override void Up()
        {
            AddColumn("gtw.Events", "WorkflowInstanceKey", c => c.String());
        }
        
        public override void Down()
        {
            // Dropping the column discards every value stored in it.
            DropColumn("gtw.Events", "WorkflowInstanceKey");
        }
    }
}
