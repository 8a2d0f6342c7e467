// Stand-in for Topshelf.Log4Net (not served): UseLog4Net configures log4net from the application's config file.
namespace Topshelf.Log4Net
{
    using log4net.Config;

    public static class Log4NetConfigurationExtensions
    {
        public static void UseLog4Net(this HostConfigurator configurator)
        {
            XmlConfigurator.Configure();
        }
    }
}
