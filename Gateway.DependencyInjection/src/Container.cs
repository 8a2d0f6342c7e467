/*
 * Builds a Unity container from ContainerSettings and exposes it through IContainer, so callers
 * resolve gateway services without knowing the concrete types. The constructor stores the
 * settings, creates the container and registers every mapping at once, so resolving works as soon
 * as construction returns. Every registration uses a container-controlled lifetime: one shared
 * instance per container, and mapped types are created on first resolve. Disposing releases the
 * Unity container and the instances it manages.
 */
using System;
using System.Collections.Generic;

using Unity;
using Unity.Injection;
using Unity.Lifetime;

using Gateway.Plugin.Configuration;
using Gateway.Data;
using Gateway.Business;
using Gateway.Business.Listening;
using Gateway.WorkflowService;
using Gateway.Business.Reporting;
using ProjectBase.Notification;
using Gateway.Business.Routing;

namespace Gateway.DependencyInjection
{
    public class Container : IContainer
    {
        private readonly IUnityContainer _container;
        
        private readonly ContainerSettings _settings;

        public Container(ContainerSettings settings)
        {
            // Null is rejected up front because RegisterTypes reads the settings values straight
            // away.
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }

            _settings = settings;
            _container = new UnityContainer();
            RegisterTypes();
        }

        public T Resolve<T>()
        {
            return _container.Resolve<T>();
        }

        public IEnumerable<T> ResolveAll<T>()
        {
            return _container.ResolveAll<T>();
        }

        /// <summary>
        /// A later registration for the same type replaces the mapping made in RegisterTypes,
        /// letting code inside this assembly substitute a ready-made object.
        /// </summary>
        internal void RegisterInstance(Type type, object instance)
        {
            _container.RegisterInstance(type, instance, new ContainerControlledLifetimeManager());
        }

        private void RegisterTypes()
        {
            // The repository object from settings is shared as it is, and the same object is also
            // passed to PublisherService below.
            _container.RegisterInstance<IPluginRepository>(_settings.PluginRepository, new ContainerControlledLifetimeManager());
            _container.RegisterType<IUnitOfWorkFactory, UnitOfWorkFactory> (new ContainerControlledLifetimeManager());
            _container.RegisterType<IEventService, EventService>(new ContainerControlledLifetimeManager());

            //pass root url to publisher service.
            var publisherServiceConstructor = new InjectionConstructor(_settings.RootUrl, _settings.AgentStatusRootUrl, _settings.ServicePort, _settings.PluginRepository);
            // The constructor arguments are fixed values read from settings at registration, so
            // PublisherService must have a constructor that takes these four values in this order.
            _container.RegisterType<IPublisherService, PublisherService>(new ContainerControlledLifetimeManager(), publisherServiceConstructor);

            // IWorkflowService is registered further down. This still works because each
            // ResolvedParameter is resolved when AgentService is first requested, not when it is
            // registered.
            var agentServiceConstructor = new InjectionConstructor(new ResolvedParameter<IUnitOfWorkFactory>(), new ResolvedParameter<IPublisherService>(), new ResolvedParameter<IWorkflowService>(), true);
            _container.RegisterType<IAgentService, AgentService>(new ContainerControlledLifetimeManager(), agentServiceConstructor);

            _container.RegisterType<IReportingService, ReportingService>(new ContainerControlledLifetimeManager());

            _container.RegisterType<INotificationService, NotificationService>(new ContainerControlledLifetimeManager());

            //add new service to container
            _container.RegisterType<IWorkflowService, Gateway.WorkflowService.WorkflowService>(new ContainerControlledLifetimeManager());


            _container.RegisterType<IRouter, Router> (new ContainerControlledLifetimeManager ());
        }

        public void Dispose()
        {
            _container.Dispose();
        }
    }
}
