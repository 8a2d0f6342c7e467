/*
 * Builds System.AddIn stores and caches the add-ins activated for each requested contract type.
 * The constructor rebuilds the pipeline store and then the add-in store, each on a task bounded by
 * a timeout, and creates the cache only after both finish. ResolveAll reads the cache without
 * locking. On a miss it finds and activates every add-in token for the type under a shared lock,
 * and caches the list only when activation completes in time. Dispose takes the same lock, empties
 * the cache and shuts each add-in down through its controller with a bounded wait.
 */
using System;
using System.AddIn.Hosting;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProjectBase.Logging;
using ILogger = ProjectBase.Tools.Logging.Wrapper.ILogger;

namespace Gateway.Plugin.Configuration
{
    public class PluginRepository : IPluginRepository
    {
        /// <summary>
        /// Upper bound on one add-in shutdown in TryShutdownAddin; when it elapses the shutdown
        /// task is left running and false is returned.
        /// </summary>
        private static readonly TimeSpan ShutdownTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Applied separately to each of the two rebuild steps, so the constructor can block for up
        /// to about 240 seconds before throwing.
        /// </summary>
        private static readonly TimeSpan RebuildTimeout = TimeSpan.FromSeconds(120);
        /// <summary>
        /// Upper bound on finding and activating the add-ins of one type in ResolveAll.
        /// </summary>
        private static readonly TimeSpan InstantiateTimeout = TimeSpan.FromSeconds(120);

        private static readonly ILogger Logger = LoggerHelper.GetLogger(typeof(PluginRepository));

        private readonly string _pipelineStoreLocation;

        private readonly string _addInPath;

        /// <summary>
        /// Maps each requested contract type to the add-ins activated for it, stored as objects so
        /// one dictionary serves every type; an entry is added only after all activations for that
        /// type succeed.
        /// </summary>
        private readonly ConcurrentDictionary<Type, List<object>> _plugins;

        /// <summary>
        /// Set once, under _lock, by Dispose; CheckNotDisposed reads it both outside and inside the
        /// lock.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Serializes cache population in ResolveAll with Dispose, so no type is activated twice
        /// and no entry is added after the cache has been emptied.
        /// </summary>
        private readonly object _lock;

        /// <summary>
        /// Validates that both directories exist, then rebuilds the pipeline store before the
        /// add-in store; the cache is created only when both rebuilds finish within RebuildTimeout,
        /// so any failure throws and leaves no usable instance.
        /// </summary>
        public PluginRepository(string pipelineStoreLocation, string addInPath)
        {
            if (pipelineStoreLocation == null)
            {
                throw new ArgumentNullException("pipelineStoreLocation");
            }
            if (!Directory.Exists(pipelineStoreLocation))
            {
                throw new ArgumentException(string.Format("The provided pipeline location does not exists: '{0}'.", pipelineStoreLocation), "pipelineStoreLocation");
            }
            if (addInPath == null)
            {
                throw new ArgumentNullException("addInPath");
            }
            if (!Directory.Exists(addInPath))
            {
                throw new ArgumentException(string.Format("The provided add-in location does not exists: '{0}'.", addInPath), "addInPath");
            }

            _lock = new object();

            _pipelineStoreLocation = pipelineStoreLocation;
            _addInPath = addInPath;

            // One token is shared by both rebuild tasks; it is cancelled only when the add-in
            // rebuild times out.
            var cancellationTokenSource = new CancellationTokenSource();
            var stopWatch = new Stopwatch();

            // AddInStore.Rebuild returns warning strings for segments it could not use rather than
            // throwing; OutputWarnings logs them.
            Func<String[]> rebuildPipelineStoreAction = () => { return AddInStore.Rebuild(_pipelineStoreLocation); };

            Logger.LogDebugFormat("Starting to rebuild the addin store located at '{0}'...", _pipelineStoreLocation);

            stopWatch.Start();

            var rebuildTask = Task.Factory.StartNew(rebuildPipelineStoreAction, cancellationTokenSource.Token);

            // Logs the outcome whenever the task ends, including after a timeout when the
            // constructor has already thrown.
            rebuildTask.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Logger.LogErrorFormat("An error occurred while trying to rebuild the addin store: {0}",
                        t.Exception.InnerException.Message);
                }
                else if (t.IsCompleted)
                {
                    Logger.LogDebug("Rebuilding the addin store is now completed");
                }
            });

            // Wait rethrows a faulted rebuild as an AggregateException, so only a timeout is
            // turned into a PluginException here.
            if (!rebuildTask.Wait(RebuildTimeout))
            {
                var msg = string.Format(CultureInfo.InvariantCulture,
                    "Could not rebuild the addin store located at '{0}' after {1} sec. The service must be restarted.",
                    _pipelineStoreLocation, RebuildTimeout.TotalSeconds);
                Logger.LogError(msg);
                throw new PluginException(msg);
            }

            stopWatch.Stop();
            // Result is read only after Wait returned true, so it does not block.
            OutputWarnings(rebuildTask.Result);

            Logger.LogDebugFormat("Rebuilt the addin store located at '{0}' completed in {1} sec.", _pipelineStoreLocation,
                stopWatch.Elapsed.TotalSeconds);

            Func<String[]> rebuildPluginsAction = () => { return AddInStore.RebuildAddIns(_addInPath); };

            Logger.LogDebugFormat("Starting to rebuild the addins located at '{0}'...", _addInPath);

            // Reset before Start so the second timing excludes the first rebuild.
            stopWatch.Reset();
            stopWatch.Start();

            rebuildTask = Task.Factory.StartNew(rebuildPluginsAction, cancellationTokenSource.Token);

            rebuildTask.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Logger.LogErrorFormat("An error occurred while trying to rebuild the addins: {0}",
                        t.Exception.InnerException.Message);
                }
                else if (t.IsCompleted)
                {
                    Logger.LogDebug("Rebuilding the addins is now completed");
                }
            });

            if (!rebuildTask.Wait(RebuildTimeout))
            {
                var msg = string.Format(CultureInfo.InvariantCulture,
                    "Could not rebuild the addins located at '{0}' after {1} sec. The service must be restarted.",
                    _addInPath,
                    RebuildTimeout.TotalSeconds);
                Logger.LogError(msg);
                // Cancelling only prevents a task that has not yet started from running; a rebuild
                // already in progress continues.
                cancellationTokenSource.Cancel();
                throw new PluginException(msg);
            }

            stopWatch.Stop();
            OutputWarnings(rebuildTask.Result);

            Logger.LogDebugFormat("Rebuilt the addins located at '{0}' completed in {1} sec.", _addInPath, stopWatch.Elapsed.TotalSeconds);

            _plugins = new ConcurrentDictionary<Type, List<object>>();
        }

        /// <summary>
        /// Returns the cached add-ins for T, or activates them on the first request. Concurrent
        /// callers for an uncached type wait on the lock and then receive the list the first caller
        /// cached. A fault or timeout caches nothing, so the next call searches and activates
        /// again. Zero tokens caches an empty list, so later calls return empty without searching.
        /// </summary>
        public IEnumerable<T> ResolveAll<T>()
        {
            CheckNotDisposed();

            var type = typeof(T);

            List<object> cachedPlugins;
            // Lock-free fast path; entries are never replaced, only removed by Dispose.
            if (_plugins.TryGetValue(type, out cachedPlugins))
            {
                // OfType is deferred, so callers enumerate the cached list itself; every item was
                // activated as T and passes the filter.
                return cachedPlugins.OfType<T>();
            }
            lock (_lock)
            {
                // Checked again because Dispose may have run while this call waited for the lock.
                CheckNotDisposed();

                // Another caller may have cached this type while this one waited for the lock.
                if (_plugins.TryGetValue(type, out cachedPlugins))
                {
                    return cachedPlugins.OfType<T>();
                }

                List<object> loadedPlugins;
                Func<List<object>> instantiatePluginAction = () =>
                {
                    Logger.LogDebugFormat("Finding addins for type {0}...", type);
                    // Searches for tokens matching the contract type using the pipeline store and
                    // the add-in directory rebuilt by the constructor.
                    var tokens = AddInStore.FindAddIns(type, _pipelineStoreLocation, _addInPath);
                    Logger.LogDebugFormat("Activating {0} addins for type {1}...", tokens.Count, type);
                    // Each add-in is activated with full trust; one failed activation shuts down the
                    // ones already activated, faults the whole task and nothing is cached for the type.
                    var plugins = new List<T>();
                    try
                    {
                        foreach (var token in tokens)
                        {
                            plugins.Add(token.Activate<T>(AddInSecurityLevel.FullTrust));
                        }
                    }
                    catch
                    {
                        plugins.ForEach(plugin => TryShutdownAddin(plugin));
                        throw;
                    }
                    Logger.LogDebugFormat("Addins for type {0} activated.", type);
                    // Converted to List<object> to fit the dictionary's value type.
                    return plugins.Cast<object>().ToList();
                };

                var cancellationTokenSource = new CancellationTokenSource();
                var instantiatePluginTask = Task.Factory.StartNew(instantiatePluginAction, cancellationTokenSource.Token);

                // Also logs the outcome when the task ends after a timeout, which the caller no
                // longer sees.
                instantiatePluginTask.ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        Logger.LogErrorFormat("An error occurred while trying to rebuild the addin for type '{0}': {1}",
                            type, t.Exception.InnerException.Message);
                    }
                    else if (t.IsCompleted)
                    {
                        Logger.LogDebugFormat("Rebuilding the addin for type '{0}' is now completed", type);
                    }
                });

                // Activations are serialized under the lock, so a slow type holds up every other
                // uncached type for up to InstantiateTimeout.
                if (!instantiatePluginTask.Wait(InstantiateTimeout))
                {
                    var msg = string.Format(CultureInfo.InvariantCulture, "Could not instanciate the addins for type '{0}' in {1} sec.", typeof(T), InstantiateTimeout.TotalSeconds);
                    cancellationTokenSource.Cancel();
                    // The activation keeps running; what it activates is never cached, so it is shut down.
                    instantiatePluginTask.ContinueWith(t => t.Result.ForEach(plugin => TryShutdownAddin(plugin)), TaskContinuationOptions.OnlyOnRanToCompletion);
                    Logger.LogError(msg);
                    throw new PluginException(msg);
                }

                // A faulted activation makes Wait throw an AggregateException before this point,
                // so only a complete list reaches the cache.
                loadedPlugins = instantiatePluginTask.Result;

                // Cannot fail, because the key was checked absent under this same lock and only
                // this block adds entries.
                _plugins.TryAdd(typeof(T), loadedPlugins);

                return loadedPlugins.OfType<T>();
            }
        }

        /// <summary>
        /// Only the first call empties the cache; later calls see _disposed and return. It first
        /// waits for any ResolveAll holding the lock, which can take up to InstantiateTimeout. Each
        /// removed instance is shut down through TryShutdownAddin, and a failed shutdown is logged
        /// while the loop moves on.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;
                // Keys are snapshotted with ToList so entries can be removed while iterating a
                // fixed set.
                foreach (var type in _plugins.Keys.ToList())
                {
                    Logger.LogDebugFormat("Disposing plugin '{0}'", type);
                    List<object> plugins;
                    _plugins.TryRemove(type, out plugins);
                    // Log indices are zero-based: three instances log 0/3, 1/3 and 2/3.
                    for (int i = 0, count = plugins.Count; i < count; i++)
                    {
                        var plugin = plugins[i];
                        Logger.LogDebugFormat("Stopping instance {0}/{1} of type '{2}'...", i, count, plugin.GetType());

                        Logger.LogDebugFormat("Shutting down the instance {0}/{1} of type '{2}'...", i, count, plugin.GetType());
                        if (TryShutdownAddin(plugin))
                        {
                            Logger.LogDebugFormat("The instance {0}/{1} of type '{2}' has been properly shut down.", i, count, plugin.GetType());
                        }
                        else
                        {
                            Logger.LogWarnFormat("The instance {0}/{1} of type '{2}' could not be properly shut down.", i, count, plugin.GetType());
                        }
                    }
                    Logger.LogDebugFormat("Plugin '{0}' has been successfully disposed.", type);
                }
            }
        }

        /// <summary>
        /// Calls Dispose and reports success; any exception is logged with the object's type and
        /// swallowed, returning false.
        /// </summary>
        private static bool TryDispose(IDisposable disposable)
        {
            try
            {
                disposable.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogErrorFormat("Failed to dispose Addin '{0}'. Error {1}",
                    disposable.GetType(), ex);
                return false;
            }
        }

        /// <summary>
        /// Shuts an add-in down through its AddInController on a task and waits up to
        /// ShutdownTimeout. Returns true only when shutdown completes in time. A timeout returns
        /// false with the task still running. A fault makes Wait throw an AggregateException, which
        /// the outer catch logs and turns into false.
        /// </summary>
        private static bool TryShutdownAddin(object addIn)
        {
            try
            {
                var cancellationTokenSource = new CancellationTokenSource();

                Action shutdownAddInAction = () =>
                {
                    // GetAddInController runs inside the task, so a failure to obtain the
                    // controller is also reported as a task fault.
                    AddInController.GetAddInController(addIn).Shutdown();
                };

                var shutdownTask = Task.Factory.StartNew(shutdownAddInAction, cancellationTokenSource.Token);

                shutdownTask.ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        Logger.LogErrorFormat("An error occurred while trying to shutdown the addin of type '{0}': {1}",
                            addIn.GetType(), t.Exception.InnerException.Message);
                    }
                    else if (t.IsCompleted)
                    {
                        Logger.LogDebugFormat("Shutting down the addin for type '{0}' is now completed", addIn.GetType());
                    }
                });

                var shutdownSuccessful = shutdownTask.Wait(ShutdownTimeout);

                if(!shutdownSuccessful)
                {
                    Logger.LogErrorFormat("Failed to shutdown or dispose Addin '{0}' within {1} sec. Cancelling the operation.",
                        addIn.GetType(), ShutdownTimeout.TotalSeconds);
                }

                return shutdownSuccessful;
            }
            catch (Exception ex)
            {
                Logger.LogErrorFormat("Failed to shutdown or dispose Addin '{0}'. Error {1}", addIn.GetType(), ex);
                return false;
            }
        }

        /// <summary>
        /// Logs each string as a warning; an empty array logs nothing.
        /// </summary>
        private static void OutputWarnings(IEnumerable<string> warnings)
        {
            foreach (var warning in warnings)
            {
                Logger.LogWarnFormat("Error while loading pipeline or addin {0}", warning);
            }
        }

        /// <summary>
        /// PluginRepository does not override ToString, so the object name reported is the class's
        /// full type name.
        /// </summary>
        private void CheckNotDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(this.ToString());
            }
        }
    }
}
