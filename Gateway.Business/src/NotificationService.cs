/*
 * Creates, looks up, saves and deletes Notification records, opening a unit of work from the
 * injected factory for each operation. A notification from CreateNotification exists only in
 * memory until SaveNotification commits it. Lookups by name use exact equality, and a concurrency
 * failure during deletion is logged rather than rethrown.
 */
using System;
using System.Collections.Generic;
using Gateway.Core;
using Gateway.Data;
using ProjectBase.Data.Exceptions;
using ProjectBase.Logging;
using ProjectBase.Notification;
using ProjectBase.Tools.Logging.Wrapper;

namespace Gateway.Business
{
    public class NotificationService : INotificationService
    {
        private static readonly ILogger Logger = LoggerHelper.GetLogger(typeof(NotificationService));
        private readonly IUnitOfWorkFactory _unitOfWorkFactory;

        public NotificationService(IUnitOfWorkFactory unitOfWorkFactory)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
        }

        #region INotificationService Members

        public INotification CreateNotification(string name)
        {
            Notification notification = Notification.Create();
            notification.Name = name;
            return notification;
        }

        public IEnumerable<INotification> GetNotifications(string name)
        {
            // The repository's query result is returned directly, and the unit of work is created
            // with false, as the read-only lookups in AgentService also do.
            return _unitOfWorkFactory.Create(false).NotificationRepository.Query(n => n.Name == name);
        }

        public void RemoveNotification(INotification notification)
        {
            try
            {
                using (IUnitOfWork uow = _unitOfWorkFactory.Create())
                {
                    // The cast means only Notification instances, such as those from
                    // CreateNotification, are accepted; any other INotification implementation
                    // throws InvalidCastException before anything is deleted.
                    uow.NotificationRepository.Delete((Notification)notification);
                    uow.Commit();
                }
            }
            catch (ConcurrencyException e)
            {
                // A ConcurrencyException is taken to mean the record is already gone, so deleting
                // the same notification twice only logs a warning; any other exception still
                // propagates.
                Logger.LogWarnFormat("Error while deleting notification: {0}. Record may already have been deleted. Error {1}",
                    notification, e.Message);
            }
        }

        public void SaveNotification(INotification notification)
        {
            using (IUnitOfWork uow = _unitOfWorkFactory.Create())
            {
                // The same cast rule applies here, and Save and Commit share one unit of work that
                // is disposed even if Commit throws.
                uow.NotificationRepository.Save((Notification)notification);
                uow.Commit();
            }
        }

        #endregion
    }
}
