/*
 * Runs the gateway as a Topshelf-controlled service whose HTTP host is built and torn down on
 * demand by a status monitor, not directly in Start. Start reads the event status setting and
 * hands Enable and Disable to an EventBasedStatusMonitor. Enable waits for the database, then
 * builds the dependency container and the HTTP host listening on localhost at the configured port;
 * Disable stops and disposes both. Enable and Disable serialize on one shared lock, and the
 * _shouldStop flag, raised by Stop before the monitor is disposed, turns a late Enable into a
 * no-op. A failed Enable sets ErrorOccurred and asks Topshelf to stop the service.
 */
namespace Gateway.Host
{
    using System;
    using System.Configuration;
    using System.Data.Common;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Business.Listening;
    using Business.Reporting;
    using DependencyInjection;
    using ListeningService;
    using ProjectBase.Status;
    using ProjectBase.Tools.Logging.Wrapper;
    using RegistrationService;
    using ReportingService;
    using RoutingService;
    using Topshelf;
    using ILogger = ProjectBase.Tools.Logging.Wrapper.ILogger;
    using LoggerHelper = ProjectBase.Logging.LoggerHelper;

    public class GatewayService : ServiceControl
    {
        private const string LocalHost = "localhost";

        private const string PluginPipelineRelativePath = "Pipeline";

        private const string PluginsPathSettingName = "PluginsPath";

        private const string GatewayServicePortSettingName = "GatewayServicePort";

        private const string EventStatusSettingName = "EventStatusName";

        /// <summary>
        /// Used both as the slice Stop waits on the shutdown task and as the extra time requested
        /// from the service host after each slice that ends unfinished.
        /// </summary>
        private static readonly TimeSpan AdditionalTimeIncrement = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Pause between connection attempts in WaitUntilGatewayDbReady; it is waited on the
        /// cancellation handle, so a cancel ends the pause early.
        /// </summary>
        private static readonly TimeSpan DbRetryDelay = TimeSpan.FromSeconds(5);

        /// <summary>
        /// The time to wait for the host to start.
        /// </summary>
        private static readonly TimeSpan HostStartTimeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// The time to wait for the host to stop.
        /// </summary>
        private static readonly TimeSpan HostStopTimeout = TimeSpan.FromMinutes(3);

        /// <summary>
        /// Created lazily in Enable and set back to null by Disable or by a failed Enable, so null
        /// means nothing is running and a repeated Enable reuses what already exists.
        /// </summary>
        private Host _host;

        private readonly string _listenerOn;

        private readonly string _serviceName;

        private Container _container;

        private HostControl _hostControl;

        private string _eventStatusName;

        /// <summary>
        /// Guards _host and _container, which Enable and Disable touch from monitor and task
        /// threads.
        /// </summary>
        private readonly object _lock;

        private IStatusMonitor _statusMonitor;

        private static readonly ILogger Logger = LoggerHelper.LoggerFactory.GetLogger(typeof(GatewayService));

        /// <summary>
        /// Starts true so an Enable arriving before Start does nothing; Start clears it and Stop
        /// sets it again.
        /// </summary>
        private bool _shouldStop = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="GatewayService"/> class.
        /// </summary>
        /// <param name="serviceName">The service name.</param>
        /// <exception cref="System.ArgumentNullException">When the <paramref name="serviceName"/> is null.</exception>
        /// <exception cref="System.InvalidOperationException">
        /// When the Url could no be retrieved from the configuration.
        /// </exception>
        public GatewayService(string serviceName)
        {
            // Process-wide handler: it logs the base exception of any faulted task nobody
            // observed, and marking it observed keeps the runtime from treating it as unhandled.
            // It is attached before the argument check, so it stays registered even when the
            // constructor throws.
            TaskScheduler.UnobservedTaskException += (sender, args) =>
            {
                Logger.LogErrorFormat("An unhandled exception occurred in some task: {0}", args.Exception.GetBaseException());
                args.SetObserved();
            };

            if (serviceName == null)
            {
                throw new ArgumentNullException("serviceName");
            }

            // set min threads number to avoid too slow start, because thread pool dynamically add threads
            ThreadPool.SetMinThreads(100, 100);

            _serviceName = serviceName;
            Logger.LogInfoFormat("Creating service '{0}'...", _serviceName);

            Uri uri;
            // A missing or non-numeric GatewayServicePort setting surfaces here as an exception
            // from GetSetting, so the service fails to construct.
            if (!TryGetRootServiceUri(out uri))
            {
                throw new InvalidOperationException("Could not retrieve service Url from the configuration.");
            }

            _listenerOn = uri.ToString();

            _lock = new object();
        }

        /// <summary>
        /// Set when Enable or Stop fails; Enable checks it to ask the host to stop. Nothing in this
        /// class resets it.
        /// </summary>
        public bool ErrorOccurred { get; private set; }

        /// <summary>
        /// Starts this service
        /// </summary>
        /// <returns></returns>
        public bool Start(HostControl hostControl)
        {
            Logger.LogInfoFormat("------------------------------------------------------------");
            Logger.LogInfoFormat("Starting service {0}...", _serviceName);

            // Cleared before the monitor starts, so that an Enable callback from the monitor is
            // not ignored.
            _shouldStop = false;
            _hostControl = hostControl;

            // The identity parser keeps the raw text; GetSetting throws if the setting is absent.
            _eventStatusName = GetSetting(EventStatusSettingName, s => s);

            _statusMonitor = new EventBasedStatusMonitor(_eventStatusName, Status.Online);
            // Enable receives the monitor's cancellation token, and the second callback discards
            // its argument and calls Disable. Start does not create the host itself; that happens
            // only when the monitor calls Enable.
            _statusMonitor.Start(Enable, c => Disable());

            Logger.LogInfoFormat("Service {0} started.", _serviceName);
            return true;
        }

        /// <summary>
        /// Stops this service
        /// </summary>
        public bool Stop(HostControl hostControl)
        {
            try
            {
                var watch = new Stopwatch();
                watch.Start();

                // Raised before the monitor is disposed, so an Enable that reaches the lock
                // afterwards returns at once; an Enable already inside the lock runs to its end
                // first.
                _shouldStop = true;

                _statusMonitor.Dispose();

                Logger.LogInfoFormat("Stopping service {0}...", _serviceName);
                // Disable runs on a pool task so this thread can keep asking for more time;
                // because Disable takes the lock, it also waits for any Enable in progress.
                Task stopTask = Task.Factory.StartNew(Disable);

                // Trace: each Wait lasts up to 10 s; after every unfinished slice the elapsed time
                // is compared with 3 minutes, and below that another 10 s is requested. The forced
                // exit therefore happens at the first check past 180 s, around 180 to 190 s.
                while (!stopTask.Wait(AdditionalTimeIncrement))
                {
                    if (watch.Elapsed > HostStopTimeout)
                    {
                        Logger.LogWarnFormat("Service {0} did not stopped after {1} seconds. Forcing to exit.", _serviceName, watch.Elapsed.TotalSeconds);
                        // Ends the process with code -1 rather than returning, so the stopped log
                        // lines below are not written.
                        Environment.Exit(-1);
                    }

                    // Reports the 10 s increment, not the total elapsed time.
                    Logger.LogInfoFormat("Service {0} did not stopped after {1} seconds. Asking for more time to stop.", _serviceName, AdditionalTimeIncrement.TotalSeconds);
                    hostControl.RequestAdditionalTime(AdditionalTimeIncrement);
                }

                Logger.LogInfoFormat("Service {0} stopped.", _serviceName);
                Logger.LogInfoFormat("------------------------------------------------------------");
                return true;
            }
            catch (Exception e)
            {
                // Any failure, including a Disable exception rethrown by stopTask.Wait as an
                // AggregateException, is logged and reported to Topshelf as false.
                Logger.LogErrorFormat("Could not stop service {0} properly: {1}", _serviceName, e);
                ErrorOccurred = true;
                return false;
            }
        }

        internal void Enable(CancellationToken cancellationToken)
        {
            lock (_lock)
            {
                // Checked inside the lock so it cannot interleave with the flag change and monitor
                // disposal in Stop.
                if (_shouldStop)
                {
                    Logger.LogWarn("Get request to enable the service while stopped. Do nothing.");
                    return;
                }

                Logger.LogInfoFormat("-------------------------------------------");
                Logger.LogInfoFormat("Enabling Service '{0}'...", _serviceName);

                try
                {
                    // Blocks until a connection opens, retrying only database errors, or until the
                    // token is cancelled.
                    WaitUntilGatewayDbReady(cancellationToken);

                    cancellationToken.ThrowIfCancellationRequested();

                    // If both objects already exist, this call only logs that the service is
                    // enabled.
                    if (_container == null)
                    {
                        var settings = CreateContainerSettings();

                        Logger.LogDebug("Creating the container...");
                        _container = new Container(settings);
                        Logger.LogDebug("Container created.");
                    }

                    if (_host == null)
                    {
                        Logger.LogDebug("Creating the host...");
                        // The assemblies of the four service projects are passed to the
                        // ServiceStack base, which looks in them for the request handlers.
                        _host = new Host(
                            _container,
                            typeof(RegistrationService.Service).Assembly,
                            typeof(RoutingService.Service).Assembly,
                            typeof(ListeningService.Service).Assembly,
                            typeof(Gateway.ReportingService.Service).Assembly);
                        Logger.LogDebug("Host created.");

                        Logger.LogDebug("Initializing the host...");
                        // Init must come before Start, because it runs Host.Configure, which
                        // registers the container and the routes.
                        _host.Init();
                        Logger.LogDebug("Host initialized.");

                        Logger.LogDebug("Starting the host...");

                        cancellationToken.ThrowIfCancellationRequested();

                        // The local copy makes the lambda capture this instance, not the field,
                        // which the catch block or Disable may set to null.
                        var host = _host;
                        // Start runs on a pool task so the wait below can be cancelled; the
                        // continuation only logs when the start faults.
                        Task task = Task.Factory.StartNew(() => host.Start(_listenerOn), cancellationToken);
                        task.ContinueWith(
                            t =>
                            {
                                Exception e = t.Exception;
                                if (e == null)
                                {
                                    Logger.LogError("An unknwon error occurred while trying to start the host.");
                                    return;
                                }

                                // A faulted task carries an AggregateException, so the inner
                                // exception's message is the useful one.
                                string message = e.InnerException != null ? e.InnerException.Message : e.Message;
                                Logger.LogErrorFormat("An error occurred while trying to start the host: {0}", message);
                            },
                            TaskContinuationOptions.OnlyOnFaulted);
                        // On cancellation this throws OperationCanceledException and leaves the
                        // start task running; a faulted start throws an AggregateException. Both
                        // reach the catch block, which tears the host down.
                        task.Wait(cancellationToken);

                        Logger.LogDebug("Host started.");
                        Logger.LogInfoFormat("Host is now listening on {1}", DateTime.Now, _listenerOn);
                    }

                    Logger.LogInfoFormat("Service {0} enabled.", _serviceName);
                }
                catch (Exception e)
                {
                    // Cancellation is logged only at info level and leaves ErrorOccurred
                    // unchanged, so the service keeps running; any other failure sets the flag.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        Logger.LogInfoFormat("Enable operation got cancelled.");
                    }
                    else
                    {
                        Logger.LogErrorFormat("Got an error while enabling the service. The service will be stopped: {0}", e);
                        ErrorOccurred = true;
                    }

                    // Both objects are released and nulled so the next Enable rebuilds them from
                    // scratch.
                    if (_host != null)
                    {
                        _host.Stop();
                        _host.Dispose();
                        _host = null;
                    }
                    if (_container != null)
                    {
                        _container.Dispose();
                        _container = null;
                    }
                }
            }

            // Done after the lock is released, because asking Topshelf to stop leads to Stop,
            // whose Disable needs this same lock.
            if (ErrorOccurred)
            {
                _hostControl.Stop();
            }
        }

        /// <summary>
        /// With nothing running it only logs; it leaves _shouldStop untouched, so the monitor can
        /// enable the service again later.
        /// </summary>
        internal void Disable()
        {
            lock (_lock)
            {
                Logger.LogInfoFormat("Disabling service {0}...", _serviceName);

                if (_host != null)
                {
                    _host.Stop();
                    _host.Dispose();
                    _host = null;
                }

                if (_container != null)
                {
                    _container.Dispose();
                    _container = null;
                }

                Logger.LogInfoFormat("Service {0} disabled.", _serviceName);
                Logger.LogInfoFormat("-------------------------------------------");
            }
        }

        /// <summary>
        /// Creates the service container settings.
        /// </summary>
        /// <returns></returns>
        private static ContainerSettings CreateContainerSettings()
        {
            // int.Parse uses the current culture; a parse failure comes back wrapped by
            // GetSetting.
            int servicesPort = GetSetting(GatewayServicePortSettingName, int.Parse);

            Uri rootServiceUri;
            // Derives the same localhost URI as the constructor, from the same port setting.
            if (!TryGetRootServiceUri(out rootServiceUri))
            {
                throw new InvalidOperationException("Could not retrieve the job uri.");
            }

            Uri statusRootUri;
            if (!Uri.TryCreate(rootServiceUri, "/agents", out statusRootUri))
            {
                throw new InvalidOperationException("Could not generate the status root uri.");
            }

            string pluginsPath = GetSetting(PluginsPathSettingName, s => s);
            string assemblyPath = AppDomain.CurrentDomain.BaseDirectory;
            // The pipeline folder always lies under the application base directory, while the
            // plugins path is taken from configuration as written.
            string pipelinePath = Path.Combine(assemblyPath, PluginPipelineRelativePath);

            Logger.LogInfoFormat("Service Configuration: root service uri: '{0}'", rootServiceUri);
            Logger.LogInfoFormat("Service Configuration: add-in path: '{0}'", pluginsPath);
            Logger.LogInfoFormat("Service Configuration: pipeline path: '{0}'", pipelinePath);

            return new ContainerSettings(servicesPort, rootServiceUri, statusRootUri, pipelinePath, pluginsPath);
        }

        /// <summary>
        /// The host is always localhost; only the port comes from configuration.
        /// </summary>
        private static bool TryGetRootServiceUri(out Uri uri)
        {
            int servicesPort = GetSetting(GatewayServicePortSettingName, int.Parse);

            uri = new Uri(string.Format(CultureInfo.InvariantCulture, "http://{0}:{1}/", LocalHost, servicesPort));
            return true;
        }

        /// <summary>
        /// A missing key throws InvalidOperationException; a parser failure, e.g. int.Parse on
        /// "abc", throws a plain Exception naming the setting, with the original error inside.
        /// </summary>
        private static T GetSetting<T>(string settingName, Func<string, T> parseMethod)
        {
            var text = ConfigurationManager.AppSettings.Get(settingName);

            if (text == null)
            {
                throw new InvalidOperationException(string.Format("Could not find the setting '{0}'", settingName));
            }

            try
            {
                return parseMethod(text);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not parse '{0}' setting", settingName), e);
            }
        }

        /// <summary>
        /// Only the provider's DbException is retried, every 5 s. A missing "GatewayContext" connection string,
        /// or any other error, escapes to Enable.
        /// </summary>
        private static void WaitUntilGatewayDbReady(CancellationToken cancellationToken)
        {
            var connectionString = ConfigurationManager.ConnectionStrings["GatewayContext"];
            var factory = DbProviderFactories.GetFactory(connectionString.ProviderName);

            bool isReady = false;

            while (!isReady)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // A new connection is created and disposed on each attempt, so a failed one is not
                // reused.
                using (var connection = factory.CreateConnection())
                {
                    connection.ConnectionString = connectionString.ConnectionString;
                    try
                    {
                        connection.Open();
                        isReady = true;
                    }
                    catch (DbException e)
                    {
                        Logger.LogErrorFormat(
                            "The database for persisting the workflow is not available. Check that the Db is accessible with the provided credentials and in particular, when using mirroring, that the DB Instance is principal. Will try again in {0} sec.{1}{2}",
                            DbRetryDelay.TotalSeconds,
                            Environment.NewLine,
                            e.Message);

                        // Returns after 5 s or as soon as the token is cancelled; the check at the
                        // top of the loop then throws.
                        cancellationToken.WaitHandle.WaitOne(DbRetryDelay);
                    }
                }
            }
        }
    }
}
