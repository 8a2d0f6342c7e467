// Stand-in for ServiceStack v3 (not served): the host settings the gateway sets.
namespace ServiceStack.WebHost.Endpoints
{
    /// <summary>
    /// Settings kept by the host. This stand-in serves no WSDL or metadata pages, so both are
    /// only held.
    /// </summary>
    public class EndpointHostConfig
    {
        public string WsdlServiceNamespace { get; set; }
        public string ServiceName { get; set; }
    }
}
