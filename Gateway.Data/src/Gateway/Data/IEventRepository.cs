/*
 * Repository for Event entities; declares nothing beyond the generic IRepository members.
 */
using Gateway.Core;
using ProjectBase.Data.EntityFramework.Repository;

namespace Gateway.Data
{
    public interface IEventRepository : IRepository<Event>
    {
    }
}
