/*
 * Holds process-wide settings behind a lazily created singleton: two integer limits are parsed
 * once at construction, while the host name is resolved on first read and then cached.
 */
using System;
using System.Globalization;
using System.Net;
using ProjectBase.Utils;

namespace Advise.Common
{
    public class Settings : ISettings
    {
        private static readonly Lazy<ISettings> _instance = new Lazy<ISettings>(() => new Settings());

        private readonly CultureInfo _currentCulture = CultureInfo.InvariantCulture;
        private int? _xServerMaxConnection;
        private int? _threadPoolMinThreads;
        private string _host;

        public static ISettings Instance => _instance.Value;

        /// <summary>
        /// int.Parse throws when a setting's text is not a valid integer, so the first Instance
        /// access fails; Lazy in its default mode then rethrows that same exception on later
        /// accesses.
        /// </summary>
        public Settings()
        {
            _xServerMaxConnection = int.Parse(Configuration.GetAppSettingValue(EAppSettings.XServerMaxConnection.ToString()));
            _threadPoolMinThreads = int.Parse(Configuration.GetAppSettingValue(EAppSettings.ThreadPoolMinThreads.ToString()));
        }

        public CultureInfo CurrentCulture => _currentCulture;

        /// <summary>
        /// Max connections to X-SAN server.
        /// </summary>
        public Wrapper<int> XServerMaxConnection => new Wrapper<int> { Object = _xServerMaxConnection.Value };

        /// <summary>
        /// Number of min thread for the threadpool
        /// </summary>
        public Wrapper<int> ThreadPoolMinThreads => new Wrapper<int> { Object = _threadPoolMinThreads.Value };

        public string Host
        {
            get
            {
                // The VirtualIP setting wins and the machine's DNS host name is the fallback;
                // whichever non-empty value is found is kept for later calls.
                if (String.IsNullOrEmpty(_host))
                {
                    _host = Configuration.GetAppSettingValue(EAppSettings.VirtualIP.ToString());
                }
                if (String.IsNullOrEmpty(_host))
                {
                    _host = Dns.GetHostName();
                }

                return _host;
            }
        }

        public static string StaticHost => Instance.Host;
    }
}
