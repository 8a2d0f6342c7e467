using System.Globalization;

namespace Advise.Common
{
    /// <summary>
    /// Settings.Instance implements this interface, reading the host and thread settings from
    /// configuration.
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// Gets the current threads culture
        /// </summary>
        CultureInfo CurrentCulture { get; }

        /// <summary>
        /// Gets the host to use
        /// </summary>
        string Host { get; }

        /// <summary>
        /// Max connections to X-SAN server.
        /// </summary>
        Wrapper<int> XServerMaxConnection { get; }

        /// <summary>
        /// Min number of threads use for the thread pool
        /// </summary>
        Wrapper<int> ThreadPoolMinThreads { get; }
    }
}
