namespace ProjectBase.Tools.Logging.BitFactory
{
    using ProjectBase.Tools.Logging.Wrapper;

    /// <summary>
    /// The logger that a unit of work writes to; hands each entry on to a wrapped logger.
    /// </summary>
    public class BitFactoryLoggerAdapter
    {
        private readonly ILogger _logger;

        public BitFactoryLoggerAdapter(ILogger logger)
        {
            _logger = logger;
        }

        public void LogDebug(string message)
        {
            _logger.LogDebug(message);
        }
    }
}
