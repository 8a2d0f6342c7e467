/*
 * Entry point that logs the process bitness, a per-run GUID and every argument, then has Topshelf
 * build and run GatewayService. Topshelf constructs the service with the display name and forwards
 * start and stop to it, and the service is registered for delayed automatic start under
 * LocalSystem with three restart recovery actions. host.Run blocks until the service or console
 * run ends, and any exception while building or running is logged with its message only.
 */
namespace Gateway.Host
{
    using System;
    using ProjectBase.Tools.Logging.Wrapper;
    using Topshelf;
    using Topshelf.Log4Net;
    using LoggerHelper = ProjectBase.Logging.LoggerHelper;

    internal class Program
    {
        private static readonly ILogger Logger = LoggerHelper.GetLogger(typeof(Program));

        /// <summary>
        /// The service name to use for registration
        /// </summary>
        private const string GatewayServiceName = "TORBETORXsquareWorkflowGatewayService";

        /// <summary>
        /// The service display name
        /// </summary>
        private const string GatewayServiceDisplayName = "TORBETOR Xsquare Workflow Gateway Service";

        private const string GatewayServiceDescription = "Receives workflow jobs sent by Xsquare to the appropriate workflow Agents and relays workflow jobs progress information emitted by workflows Agents.";

        private static void Main(string[] args)
        {
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one, giving 32 or 64.
            int bitness = IntPtr.Size * 8;

            // The same GUID appears in the start and exit log lines, which ties them to one run.
            Guid executionId = Guid.NewGuid();
            Logger.LogInfo(string.Format("Executing {0}... ({1}-bit) [{2}]", GatewayServiceName, bitness, executionId));

            for (int i = 0; i < args.Length; i++)
            {
                Logger.LogInfoFormat("Arg[{0}]='{1}' ", i, args[i]);
            }

            GatewayService service = null;

            try
            {
                var host = HostFactory.New(
                    x =>
                    {
                        x.UseLog4Net();

                        x.Service<GatewayService>(
                            sc =>
                            {
                                // The display name is what GatewayService uses in its log lines;
                                // its constructor throws when the port setting is missing or
                                // invalid.
                                sc.ConstructUsing(name => service = new GatewayService(GatewayServiceDisplayName));
                                sc.WhenStarted((s, hostControl) =>
                                                    {
                                                        return s.Start(hostControl);
                                                    });
                                sc.WhenStopped((s, hostControl) =>
                                                    {
                                                        return s.Stop(hostControl);
                                                    });
                            });

                        x.SetServiceName(GatewayServiceName);
                        x.SetDisplayName(GatewayServiceDisplayName);
                        x.SetDescription(GatewayServiceDescription);

                        x.StartAutomaticallyDelayed();
                        x.RunAsLocalSystem();

                        // Windows applies the actions in order to the first, second and later
                        // failures, so every failure restarts the service.
                        x.EnableServiceRecovery(rc =>
                        {
                            rc.RestartService(1); // restart the service after 1 minute
                            rc.RestartService(1); // restart the service after 1 minute
                            rc.RestartService(1); // restart the service after 1 minute
                        }
                        );
                    });

                host.Run();

                Console.WriteLine("Done.");
                Logger.LogInfo(string.Format("Exiting {0} [{1}]", GatewayServiceName, executionId));
            }
            catch (Exception e)
            {
                // Only the message is logged, without a stack trace or inner exceptions.
                Logger.LogErrorFormat("The service '{0}' could not be started: {1}", GatewayServiceDisplayName, e.Message);
            }
        }
    }
}
