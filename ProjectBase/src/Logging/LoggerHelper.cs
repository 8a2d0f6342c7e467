/*
 * Holds one Log4NetLoggerFactory, created on first use of the class, and hands out loggers from
 * it, so every caller gets log4net-backed loggers.
 */
namespace ProjectBase.Logging
{
    using System;
    using ProjectBase.Tools.Logging.Wrapper;

    /// <summary>
    /// The logger factory that the program shares.
    /// </summary>
    public static class LoggerHelper
    {
        private static readonly ILoggerFactory Factory = new Log4NetLoggerFactory();

        public static ILoggerFactory LoggerFactory
        {
            get { return Factory; }
        }

        public static ILogger GetLogger(Type type)
        {
            return Factory.GetLogger(type);
        }
    }
}
