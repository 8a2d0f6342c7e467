/*
 * Resolution contract for gateway services, disposable to release what it owns.
 */
using System;
using System.Collections.Generic;

namespace Gateway.DependencyInjection
{
    public interface IContainer : IDisposable
    {
        T Resolve<T>();

        IEnumerable<T> ResolveAll<T>();
    }
}
