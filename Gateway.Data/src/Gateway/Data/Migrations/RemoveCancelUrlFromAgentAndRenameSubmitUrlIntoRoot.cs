/*
 * Replaces the SubmitUrl and CancelUrl columns of gtw.Agents with a single RootUrl column, and
 * Down restores the two old columns in place of RootUrl.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Gateway.Data.Migrations
{
    public sealed class RemoveCancelUrlFromAgentAndRenameSubmitUrlIntoRoot : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            // RootUrl is created empty and SubmitUrl is dropped right after, so no stored submit
            // URL is carried over into RootUrl.
            AddColumn("gtw.Agents", "RootUrl", c => c.String());
            DropColumn("gtw.Agents", "SubmitUrl");
            DropColumn("gtw.Agents", "CancelUrl");
        }
        
        public override void Down()
        {
            // Down also copies nothing back, so a round trip leaves all three URL columns empty.
            AddColumn("gtw.Agents", "CancelUrl", c => c.String());
            AddColumn("gtw.Agents", "SubmitUrl", c => c.String());
            DropColumn("gtw.Agents", "RootUrl");
        }

        string IMigrationMetadata.Id
        {
            get { return "201402040923488_RemoveCancelUrlFromAgentAndRenameSubmitUrlIntoRoot"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(RemoveCancelUrlFromAgentAndRenameSubmitUrlIntoRoot));
    }
}
