// Stand-in for Topshelf (not served): the configurators Program calls, and a console run of the service.
namespace Topshelf
{
    using System;
    using System.Linq;
    using System.Threading;
    using log4net;
    using Mono.Unix;
    using Mono.Unix.Native;

    public interface ServiceControl
    {
        bool Start(HostControl hostControl);
        bool Stop(HostControl hostControl);
    }

    public interface HostControl
    {
        /// <summary>Asks the host to stop the service.</summary>
        void Stop();

        void RequestAdditionalTime(TimeSpan timeRemaining);
    }

    public static class HostFactory
    {
        public static Host New(Action<HostConfigurator> configure)
        {
            var configurator = new HostConfigurator();
            configure(configurator);
            return new Host(configurator);
        }
    }

    /// <summary>
    /// Collects the service and its name. Display name, description, start mode, account and
    /// recovery are Windows service control matters: they are taken, not acted on.
    /// </summary>
    public class HostConfigurator
    {
        internal Func<HostControl, string, Func<bool>> RunService;

        public void Service<T>(Action<ServiceConfigurator<T>> configure)
            where T : class
        {
            var configurator = new ServiceConfigurator<T>();
            configure(configurator);
            RunService = configurator.Run;
        }

        public void SetServiceName(string name)
        {
            ServiceName = name;
        }

        public void SetDisplayName(string name)
        {
        }

        public void SetDescription(string description)
        {
        }

        public void StartAutomaticallyDelayed()
        {
        }

        public void RunAsLocalSystem()
        {
        }

        public void EnableServiceRecovery(Action<ServiceRecoveryConfigurator> configure)
        {
        }

        internal string ServiceName { get; private set; } = "service";
    }

    public class ServiceRecoveryConfigurator
    {
        public void RestartService(int delayInMinutes)
        {
        }
    }

    public class ServiceConfigurator<T>
        where T : class
    {
        private Func<string, T> _factory;
        private Func<T, HostControl, bool> _start;
        private Func<T, HostControl, bool> _stop;

        public void ConstructUsing(Func<string, T> factory)
        {
            _factory = factory;
        }

        public void WhenStarted(Func<T, HostControl, bool> start)
        {
            _start = start;
        }

        public void WhenStopped(Func<T, HostControl, bool> stop)
        {
            _stop = stop;
        }

        /// <summary>Constructs and starts the service; returns the action that stops it, or null when it did not start.</summary>
        internal Func<bool> Run(HostControl hostControl, string serviceName)
        {
            T service = _factory(serviceName);
            if (!_start(service, hostControl))
            {
                return null;
            }

            return () => _stop(service, hostControl);
        }
    }

    /// <summary>
    /// Runs the service in the console: construct, start, wait for Ctrl+C, SIGTERM or
    /// HostControl.Stop, then stop.
    /// </summary>
    public class Host : HostControl
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Host));
        private readonly HostConfigurator _configurator;
        private readonly ManualResetEvent _stopRequested = new ManualResetEvent(false);

        internal Host(HostConfigurator configurator)
        {
            _configurator = configurator;
        }

        public void Run()
        {
            string name = _configurator.ServiceName;
            WatchSignals();
            try
            {
                Log.InfoFormat("Starting service '{0}'...", name);
                Func<bool> stop = _configurator.RunService(this, name);
                if (stop == null)
                {
                    Log.ErrorFormat("The service '{0}' did not start.", name);
                    return;
                }

                Log.InfoFormat("The service '{0}' is now running, press Control+C to exit.", name);
                _stopRequested.WaitOne();
                Log.InfoFormat("Stopping service '{0}'...", name);
                if (stop())
                {
                    Log.InfoFormat("The service '{0}' stopped.", name);
                }
                else
                {
                    Log.ErrorFormat("The service '{0}' did not stop properly.", name);
                }
            }
            finally
            {
                _stopRequested.Set();
            }
        }

        void HostControl.Stop()
        {
            Log.Info("Stop requested by the service.");
            _stopRequested.Set();
        }

        void HostControl.RequestAdditionalTime(TimeSpan timeRemaining)
        {
            Log.InfoFormat("Additional time requested ({0}); a console run does not time out.", timeRemaining);
        }

        /// <summary>
        /// Watches SIGINT (Control+C) and SIGTERM through Mono.Posix (the gateway runs under Mono);
        /// this also catches a SIGINT that the parent process set to be ignored.
        /// </summary>
        private void WatchSignals()
        {
            var signals = new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };
            new Thread(() =>
            {
                while (!_stopRequested.WaitOne(0))
                {
                    UnixSignal.WaitAny(signals, 250);
                    var raised = signals.FirstOrDefault(signal => signal.IsSet);
                    if (raised != null)
                    {
                        Log.InfoFormat("{0} received, stopping.", raised.Signum);
                        _stopRequested.Set();
                    }
                }

                // Restores the default handlers: a second signal during the stop ends the process.
                foreach (var signal in signals)
                {
                    signal.Dispose();
                }
            }) { IsBackground = true }.Start();
        }
    }
}
