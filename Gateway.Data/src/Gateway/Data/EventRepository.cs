using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Gateway.Core;

namespace Gateway.Data
{
    /// <summary>
    /// Repository that gives access to the Event entity store by providing EventHandler methods for the interaction with the Event entity store.
    /// </summary>
    /// <seealso cref="Gateway.Data.Repository&lt;Gateway.Core.Event&gt;" />
    /// <seealso cref="Gateway.Data.IEventRepository" />
    internal class EventRepository : Repository<Event>, IEventRepository
    {
        #region Constructors & Destructors
        
        /// <summary>
        /// Initializes a new instance of the <see cref="EventRepository"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public EventRepository(GatewayContext context)
            : base(context)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Selects all viable elements from the entity storage.  
        /// </summary>
        /// <param name="subSelector">Expressions for including sub classes.</param>
        /// <returns>
        /// An enumerable of all elements.
        /// </returns>
        public override IEnumerable<Event> GetAll(params Expression<System.Func<Event, object>>[] subSelector)
        {
            // Sorting happens after the base call in memory on the returned sequence, ordered by
            // listener name and then workflow instance key; equal keys keep no guaranteed order.
            return base.GetAll(subSelector).OrderBy(evt => evt.ListenerName).ThenBy(evt => evt.WorkflowInstanceKey);
        }

        #endregion
    }
}
