/*
 * Host-side logging interface with five levels. Each level has a plain message call, format calls
 * taking one object, two objects or an object array, and an enabled flag. LoggerAdapter implements
 * it over the host logger, and ViewToContractLogger forwards contract calls into it.
 */
namespace Gateway.Plugin.Common.HostViews
{
    /// <summary>
    /// A logger as seen on this side of the add-in boundary.
    /// </summary>
    public interface ILoggerView
    {
        void LogDebug(string message);
        void LogDebugFormat(string format, object arg0);
        void LogDebugFormat(string format, object arg0, object arg1);
        /// <summary>
        /// A string[] passed here binds to this overload directly, because arrays of references
        /// convert to object[].
        /// </summary>
        void LogDebugFormat(string format, params object[] args);
        void LogError(string message);
        void LogErrorFormat(string format, object arg0);
        void LogErrorFormat(string format, object arg0, object arg1);
        void LogErrorFormat(string format, params object[] args);
        void LogFatal(string message);
        void LogFatalFormat(string format, object arg0);
        void LogFatalFormat(string format, object arg0, object arg1);
        void LogFatalFormat(string format, params object[] args);
        void LogInfo(string message);
        void LogInfoFormat(string format, object arg0);
        void LogInfoFormat(string format, object arg0, object arg1);
        void LogInfoFormat(string format, params object[] args);
        void LogWarn(string message);
        void LogWarnFormat(string format, object arg0);
        void LogWarnFormat(string format, object arg0, object arg1);
        void LogWarnFormat(string format, params object[] args);
        /// <summary>
        /// Lets a caller skip building an expensive message when the level is off.
        /// </summary>
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
    }
}
