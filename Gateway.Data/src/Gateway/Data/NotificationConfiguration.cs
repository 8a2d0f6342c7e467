using Gateway.Core;

namespace Gateway.Data
{
    /// <summary>
    /// Provides all mapping information to specify how Notification entity will map to the database using Entity Framework Code First.
    /// </summary>
    internal class NotificationConfiguration : EntityConfiguration<Notification>
    {
        public NotificationConfiguration(string schema)
            : base("Notifications", schema)
        {
            // The notification payload is kept out of the mapping even though the table has a
            // column for it.
            this.Ignore(a => a.NotificationObject);
        }
    }
}
