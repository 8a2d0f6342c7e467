using System.AddIn.Contract;
using System.AddIn.Pipeline;

namespace Gateway.Plugin.Common.Contracts
{
    /// <summary>
    /// Logging service passed across the add-in boundary. Arguments are strings only, so callers
    /// format values to text before crossing; the fixed one- and two-argument overloads let common
    /// calls avoid building an array. The Is*Enabled properties let a caller skip building costly
    /// messages when a level is off, saving a cross-domain call per suppressed message. Levels run
    /// DEBUG, INFO, WARN, ERROR, FATAL, and each level offers the same four methods: plain message,
    /// one argument, two arguments, and a params array.
    /// </summary>
    [AddInContract]
    public interface ILogger : IContract
    {
        /// <summary>
        ///   Log a message with the DEBUG level.
        /// </summary>
        void LogDebug(string message);

        /// <summary>
        ///   Log a formatted string with the DEBUG level.
        /// </summary>
        void LogDebugFormat(string format, string arg0);

        /// <summary>
        ///   Log a formatted string with the DEBUG level.
        /// </summary>
        void LogDebugFormat(string format, string arg0, string arg1);

        /// <summary>
        ///   Log a formatted string with the DEBUG level.
        /// </summary>
        void LogDebugFormat(string format, params string[] args);

        /// <summary>
        ///   Log a message with the ERROR level.
        /// </summary>
        void LogError(string message);

        /// <summary>
        ///   Log a formatted string with the ERROR level.
        /// </summary>
        void LogErrorFormat(string format, string arg0);

        /// <summary>
        ///   Log a formatted string with the ERROR level.
        /// </summary>
        void LogErrorFormat(string format, string arg0, string arg1);

        /// <summary>
        ///   Log a formatted string with the ERROR level.
        /// </summary>
        void LogErrorFormat(string format, params string[] args);

        /// <summary>
        ///   Log a message with the FATAL level.
        /// </summary>
        void LogFatal(string message);

        /// <summary>
        ///   Log a formatted string with the FATAL level.
        /// </summary>
        void LogFatalFormat(string format, string arg0);

        /// <summary>
        ///   Log a formatted string with the FATAL level.
        /// </summary>
        void LogFatalFormat(string format, string arg0, string arg1);

        /// <summary>
        ///   Log a formatted string with the FATAL level.
        /// </summary>
        void LogFatalFormat(string format, params string[] args);

        /// <summary>
        ///   Log a message with the INFO level.
        /// </summary>
        void LogInfo(string message);

        /// <summary>
        ///   Log a formatted string with the INFO level.
        /// </summary>
        void LogInfoFormat(string format, string arg0);

        /// <summary>
        ///   Log a formatted string with the INFO level.
        /// </summary>
        void LogInfoFormat(string format, string arg0, string arg1);

        /// <summary>
        ///   Log a formatted string with the INFO level.
        /// </summary>
        void LogInfoFormat(string format, params string[] args);

        /// <summary>
        ///   Log a message with the WARN level.
        /// </summary>
        void LogWarn(string message);

        /// <summary>
        ///   Log a formatted string with the WARN level.
        /// </summary>
        void LogWarnFormat(string format, string arg0);

        /// <summary>
        ///   Log a formatted string with the WARN level.
        /// </summary>
        void LogWarnFormat(string format, string arg0, string arg1);

        /// <summary>
        ///   Log a formatted string with the WARN level.
        /// </summary>
        void LogWarnFormat(string format, params string[] args);

        /// <summary>
        ///   Checks if this logger is enabled for the DEBUG level.
        /// </summary>
        bool IsDebugEnabled { get; }

        /// <summary>
        ///   Checks if this logger is enabled for the INFO level.
        /// </summary>
        bool IsInfoEnabled { get; }

        /// <summary>
        ///   Checks if this logger is enabled for the WARN level.
        /// </summary>
        bool IsWarnEnabled { get; }

        /// <summary>
        ///   Checks if this logger is enabled for the ERROR level.
        /// </summary>
        bool IsErrorEnabled { get; }

        /// <summary>
        ///   Checks if this logger is enabled for the FATAL level.
        /// </summary>
        bool IsFatalEnabled { get; }
    }
}
