using System;
using Gateway.Core;

namespace Gateway.Business
{
    /// <summary>
    /// Represents a class to manage create, update or delete publications.
    /// </summary>
    public interface IPublisherService : IDisposable
    {
        /// <summary>
        /// Publish a service.
        /// </summary>
        /// <param name="agent">Agent to publish.</param>
        void Publish(Agent agent);

        /// <summary>
        /// Unpublish a service.
        /// </summary>
        /// <param name="agent">Agent to unpublish.</param>
        void Unpublish(Agent agent);
    }
}
