/*
 * Entity Framework migration reshaping the Events, Agents and Notifications tables of the gtw
 * schema. Up applies the changes and Down undoes them in reverse order. The metadata members give
 * Entity Framework the migration's Id and target model.
 */
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace Gateway.Data.Migrations
{
    /// <summary>
    /// Brings the tables to the columns that the model maps: events keep a listener name and
    /// criteria, agents an up flag, notifications a name and the serialized object.
    /// </summary>
    public sealed class AlignSchemaWithModel : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            // Dropping a column discards its data, so Down can recreate ParentId, Event,
            // ConnectedUrl and AgentID only as empty string columns.
            DropColumn("gtw.Events", "ParentId");
            DropColumn("gtw.Events", "Event");
            AddColumn("gtw.Events", "ListenerName", c => c.String());
            AddColumn("gtw.Events", "Criteria", c => c.String());
            // A rename keeps the column's existing values, unlike the drop and add pairs around
            // it.
            RenameColumn("gtw.Agents", "IsConnected", "IsUp");
            DropColumn("gtw.Agents", "ConnectedUrl");
            DropColumn("gtw.Notifications", "AgentID");
            RenameColumn("gtw.Notifications", "NotificationObject", "Notif");
            AddColumn("gtw.Notifications", "Name", c => c.String());
        }

        public override void Down()
        {
            DropColumn("gtw.Notifications", "Name");
            RenameColumn("gtw.Notifications", "Notif", "NotificationObject");
            AddColumn("gtw.Notifications", "AgentID", c => c.String());
            AddColumn("gtw.Agents", "ConnectedUrl", c => c.String());
            RenameColumn("gtw.Agents", "IsUp", "IsConnected");
            DropColumn("gtw.Events", "Criteria");
            DropColumn("gtw.Events", "ListenerName");
            AddColumn("gtw.Events", "Event", c => c.String());
            AddColumn("gtw.Events", "ParentId", c => c.String());
        }

        string IMigrationMetadata.Id
        {
            // Entity Framework records this Id in its migration history, and a changed Id makes
            // the migration look not yet applied.
            get { return "202501010000000_AlignSchemaWithModel"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            // Read from the resource named Target embedded for this class; GetString throws if
            // that resource set cannot be found.
            get { return Resources.GetString("Target"); }
        }

        private readonly ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(AlignSchemaWithModel));
    }
}
