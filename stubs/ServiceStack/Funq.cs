// Stand-in for Funq, the container of ServiceStack v3 (not served): Register, ReusedWithin, TryResolve, Dispose.
namespace Funq
{
    using System;
    using System.Collections.Generic;

    public enum ReuseScope
    {
        None,
        Container
    }

    /// <summary>
    /// Holds one factory per service type. Dispose drops registrations and kept instances; it does
    /// not dispose them, since the gateway registers only instances it owns elsewhere.
    /// </summary>
    public class Container : IDisposable
    {
        private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();

        public Registration Register<TService>(Func<Container, TService> factory)
        {
            lock (_registrations)
            {
                var registration = new Registration(c => factory(c));
                _registrations[typeof(TService)] = registration;
                return registration;
            }
        }

        /// <summary>Returns the registered service, or default when none is registered.</summary>
        public TService TryResolve<TService>()
        {
            Registration registration;
            lock (_registrations)
            {
                if (!_registrations.TryGetValue(typeof(TService), out registration))
                {
                    return default(TService);
                }
            }

            return (TService)registration.GetInstance(this);
        }

        public void Dispose()
        {
            lock (_registrations)
            {
                _registrations.Clear();
            }
        }

        public class Registration
        {
            private readonly Func<Container, object> _factory;
            private ReuseScope _scope = ReuseScope.None;
            private object _instance;
            private bool _created;

            internal Registration(Func<Container, object> factory)
            {
                _factory = factory;
            }

            public void ReusedWithin(ReuseScope scope)
            {
                _scope = scope;
            }

            internal object GetInstance(Container container)
            {
                if (_scope == ReuseScope.None)
                {
                    return _factory(container);
                }

                lock (this)
                {
                    if (!_created)
                    {
                        _instance = _factory(container);
                        _created = true;
                    }

                    return _instance;
                }
            }
        }
    }
}
