/*
 * Declares a disposable repository whose one method returns a sequence of instances for a
 * requested type.
 */
using System;
using System.Collections.Generic;

namespace Gateway.Plugin.Configuration
{
    public interface IPluginRepository : IDisposable
    {
        IEnumerable<T> ResolveAll<T>();
    }
}
