/*
 * Repository for Notification entities; declares nothing beyond the generic IRepository members.
 */
using Gateway.Core;
using ProjectBase.Data.EntityFramework.Repository;

namespace Gateway.Data
{
    public interface INotificationRepository : IRepository<Notification>
    {
    }
}
