/*
 * Builds one shared composite logger on first use from the application's logging configuration
 * sections, adding a child logger for each section that is present and enabled, plus a debug
 * logger that is always added. Access goes through a lock so only one thread runs the setup, and
 * the same instance is then reused for the life of the process.
 */
using System.Configuration;
using System.Net.Mail;
using ProjectBase.Tools.Logging;

namespace Advise.Common.Tools.Logging
{
    public class LoggerHelper
    {
        public const string LINE_SEPARATION = "------------------------------------";

        static CompositeLogger logger;
        static readonly object loggerLock = new object();
        public static CompositeLogger Logger
        {
            get
            {
                // The lock makes the null check and the initialisation atomic; because C# locks
                // are reentrant, InitLogger can call back into this getter on the same thread
                // without deadlocking.
                lock (loggerLock)
                {
                    if (logger == null)
                    {
                        InitLogger();
                    }
                    return logger;
                }
            }
        }

        private static void InitLogger()
        {
            // The field must be set before the Logger calls below, because they re-enter the
            // getter, which then sees a non-null field and returns this instance instead of
            // starting initialisation again.
            logger = new CompositeLogger();

            var debugSection = ConfigurationManager.GetSection("LoggingConfiguration/Custom/DebugFileConfiguration") as FileConfiguration;
            var errorSection = ConfigurationManager.GetSection("LoggingConfiguration/Custom/ErrorFileConfiguration") as FileConfiguration;
            // The custom debug file section takes precedence; the default file section is used
            // only when the custom one is absent or is not a FileConfiguration.
            if (debugSection == null)
            {
                debugSection = ConfigurationManager.GetSection("LoggingConfiguration/Default/FileConfiguration") as FileConfiguration;
            }
            var emailSection = ConfigurationManager.GetSection("LoggingConfiguration/Default/EmailConfiguration") as EmailConfiguration;
            var socketSection = ConfigurationManager.GetSection("LoggingConfiguration/Default/SocketConfiguration") as SocketConfiguration;
            var eventSection = ConfigurationManager.GetSection("LoggingConfiguration/Default/EventConfiguration") as EventConfiguration;

            // A file logger is added only when its section is enabled and gives a non-empty path,
            // and each one is registered under the section's Name.
            if (debugSection != null && debugSection.Enabled && !string.IsNullOrEmpty(debugSection.GetPath()))
            {
                var file = new FileLogger(debugSection.GetPath(), debugSection.MaxSize, debugSection.FilesToKeep);
                file.SeverityThreshold = debugSection.Severity;
                file.Formatter.FormatString = debugSection.DateFormatString;
                Logger.AddLogger(debugSection.Name, file);
            }

            if (errorSection != null && errorSection.Enabled && !string.IsNullOrEmpty(errorSection.GetPath()))
            {
                var file = new FileLogger(errorSection.GetPath(), errorSection.MaxSize, errorSection.FilesToKeep);
                file.SeverityThreshold = errorSection.Severity;
                file.Formatter.FormatString = errorSection.DateFormatString;
                Logger.AddLogger(errorSection.Name, file);
            }

            if (emailSection != null && emailSection.Enabled)
            {
                SmtpClient smtpClient = new SmtpClient(emailSection.Host, emailSection.Port);
                var email = new EmailLogger(smtpClient, emailSection.From, emailSection.To);
                email.SeverityThreshold = emailSection.Severity;
                email.Formatter.FormatString = emailSection.DateFormatString;
                Logger.AddLogger(emailSection.Name, email);
            }

            if (socketSection != null && socketSection.Enabled)
            {
                Logger socket = new SerialSocketLogger(socketSection.Host, socketSection.Port);
                // The socket logger is wrapped in an InsistentLogger built from the section's
                // Capacity and RetryTime, and it is this wrapper that gets registered.
                socket = new InsistentLogger(socket, socketSection.Capacity, socketSection.RetryTime);
                socket.Formatter.FormatString = socketSection.DateFormatString;
                Logger.AddLogger(socketSection.Name, socket);
            }

            if (eventSection != null && eventSection.Enabled)
            {
                Logger eventLog = new EventLogLogger(eventSection.LogName);
                eventLog.Formatter.FormatString = eventSection.DateFormatString;
                Logger.AddLogger(eventSection.Name, eventLog);
            }

            // Added with the All threshold even when no section is configured, so the composite
            // always has at least this one child.
            Logger debugLogger = new DebugLogger();
            debugLogger.SeverityThreshold = LogSeverity.All;
            Logger.AddLogger("DebugLogger", debugLogger);
        }
    }
}
