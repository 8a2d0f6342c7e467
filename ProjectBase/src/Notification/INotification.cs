namespace ProjectBase.Notification
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A stored item of a named notification queue.
    /// </summary>
    public interface INotification
    {
        object NotificationObject { get; set; }
    }

    /// <summary>
    /// Stores the notifications of the queues.
    /// </summary>
    public interface INotificationService
    {
        INotification CreateNotification(string name);

        IEnumerable<INotification> GetNotifications(string name);

        void RemoveNotification(INotification notification);

        void SaveNotification(INotification notification);
    }

    /// <summary>
    /// Tells that storing or removing a notification failed; Skip gives that operation up,
    /// otherwise it is tried again.
    /// </summary>
    public class CRUDOperationNotificationFailedEventArgs : EventArgs
    {
        public CRUDOperationNotificationFailedEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }

        public bool Skip { get; set; }
    }
}
