/*
 * Stores notifications by turning each NotificationObject into NetDataContractSerializer XML text
 * in the Notif field before saving. Query and GetAll run the base query and then rebuild
 * NotificationObject from that text on every result.
 */
namespace Gateway.Data
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Runtime.Serialization;

    using Gateway.Core;

    class NotificationRepository : Repository<Notification>, INotificationRepository
    {
        public NotificationRepository( GatewayContext context )
            : base( context )
        {
        }

        public override IEnumerable<Notification> Query( Expression<Func<Notification, bool>> filter, params Expression<Func<Notification, object>>[] subSelector )
        {
            return Deserialize( base.Query( filter, subSelector ) );
        }

        public override IEnumerable<Notification> GetAll( params Expression<Func<Notification, object>>[] subSelector )
        {
            return Deserialize( base.GetAll( subSelector ) );
        }

        public override void Save( Notification notif )
        {
            NetDataContractSerializer serializer = new NetDataContractSerializer();
            using( MemoryStream mstr = new MemoryStream() )
            {
                serializer.Serialize( mstr, notif.NotificationObject );
                // The stream is rewound so the reader starts at the beginning of the XML just
                // written, not at its end.
                mstr.Position = 0;
                notif.Notif = new StreamReader( mstr ).ReadToEnd();
            }
            base.Save( notif );
        }

        private IEnumerable<Notification> Deserialize( IEnumerable<Notification> notifications )
        {
            // ToList deserializes every notification once and eagerly, not again on each
            // enumeration; the returned objects are the same entities, now with NotificationObject
            // set.
            return notifications.Select( x => Deserialize( x ) ).ToList();
        }

        private static Notification Deserialize( Notification notif )
        {
            NetDataContractSerializer serializer = new NetDataContractSerializer();
            using( var mstr = new MemoryStream() )
            {
                var strWriter = new StreamWriter( mstr );
                strWriter.Write( notif.Notif );
                // Flush pushes the writer's buffered text into the stream before rewinding;
                // without it the serializer could read an empty or partial document.
                strWriter.Flush();
                mstr.Position = 0;
                notif.NotificationObject = serializer.Deserialize( mstr );
            }
            return notif;
        }
    }
}
