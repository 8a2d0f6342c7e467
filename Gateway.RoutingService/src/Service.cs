/*
 * Wires the routing service to a dependency container, either taken from the host's resolver or
 * passed in, and resolves its router from that container during construction.
 */
using Gateway.Business.Routing;
using Gateway.DependencyInjection;
using System;

namespace Gateway.RoutingService
{
    public partial class Service : ServiceStack.ServiceInterface.Service
    {
        public Service()
        {
            // A null result stops construction here, so no instance exists without a container.
            var container = TryResolve<IContainer>();

            if (container == null)
            {
                throw new InvalidOperationException("Could not resolve the container. Check your configuration.");
            }

            Init(container);
        }

        public Service(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            Init(container);
        }

        /// <summary>
        /// Both constructors reach this only after their null check, so Resolve is never called on
        /// a null container.
        /// </summary>
        private void Init(IContainer container)
        {
            _container = container;

            _router = _container.Resolve<IRouter>();
        }
    }
}
