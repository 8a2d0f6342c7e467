namespace ProjectBase.Tools.Logging.BitFactory
{
    using System;
    using ProjectBase.Tools.Logging.Wrapper;

    /// <summary>
    /// The logger that a unit of work writes to; hands each entry on to a wrapped logger.
    /// </summary>
    public class BitFactoryLoggerAdapter
    {
        private readonly ILogger _logger;

        public BitFactoryLoggerAdapter(ILogger logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            _logger = logger;
        }

        public void LogDebug(string message)
        {
            _logger.LogDebug(message);
        }

        public void LogError(string message, Exception exception)
        {
            _logger.LogErrorFormat("{0}{1}{2}", message, Environment.NewLine, exception);
        }
    }
}
