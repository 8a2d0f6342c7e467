// Stand-in for ServiceStack v3 (not served): the self-hosted HttpListener host, request binding and dispatch.
namespace ServiceStack.WebHost.Endpoints.Support
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using ServiceHost;
    using ServiceInterface;
    using ServiceInterface.ServiceModel;
    using Container = Funq.Container;

    public delegate object HandleServiceExceptionDelegate(IHttpRequest httpReq, object request, Exception exception);

    /// <summary>
    /// The service name given to the constructor is not used: no metadata pages are served.
    /// Serves the routes on an HttpListener: binds the request DTO from the JSON body, the query
    /// string and the path variables, calls the method named after the verb (Get, Post, Delete) that takes
    /// that DTO on a new service object, and writes the result as JSON.
    /// </summary>
    public abstract class HttpListenerBase : IDisposable
    {
        [ThreadStatic]
        private static HttpListenerBase _current;

        private readonly Assembly[] _assembliesWithServices;
        private readonly ServiceRoutes _routes = new ServiceRoutes();
        private readonly Dictionary<Type, Type> _serviceTypes = new Dictionary<Type, Type>();
        private HttpListener _listener;

        protected HttpListenerBase(string serviceName, params Assembly[] assembliesWithServices)
        {
            _assembliesWithServices = assembliesWithServices;
            PreRequestFilters = new List<Action<IHttpRequest, IHttpResponse>>();
        }

        /// <summary>The host dispatching on this thread; services resolve from its container.</summary>
        internal static HttpListenerBase Current => _current;

        internal Container Container { get; private set; }

        public IServiceRoutes Routes => _routes;

        public List<Action<IHttpRequest, IHttpResponse>> PreRequestFilters { get; }

        public HandleServiceExceptionDelegate ServiceExceptionHandler { get; set; }

        public abstract void Configure(Container container);

        /// <summary>Takes the settings; no metadata or WSDL pages are served, so none is used.</summary>
        public void SetConfig(EndpointHostConfig config)
        {
        }

        /// <summary>Creates the container, runs Configure and finds the service types of the assemblies.</summary>
        public void Init()
        {
            Container = new Container();
            Configure(Container);

            var services = _assembliesWithServices.SelectMany(a => a.GetTypes())
                .Where(t => t.IsClass && !t.IsAbstract && typeof(Service).IsAssignableFrom(t));
            foreach (var serviceType in services)
            {
                foreach (var method in serviceType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    var parameters = method.GetParameters();
                    if (parameters.Length == 1 && IsVerbMethod(method.Name))
                    {
                        _serviceTypes[parameters[0].ParameterType] = serviceType;
                    }
                }
            }
        }

        /// <summary>Starts listening on a prefix such as "http://localhost:8080/".</summary>
        public virtual void Start(string urlBase)
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(urlBase.EndsWith("/") ? urlBase : urlBase + "/");
            _listener.Start();
            Task.Run(() => Listen(_listener));
        }

        public virtual void Stop()
        {
            if (_listener != null && _listener.IsListening)
            {
                _listener.Stop();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _listener != null)
            {
                _listener.Close();
                _listener = null;
            }
        }

        private static bool IsVerbMethod(string name)
        {
            // Only Get, Post and Delete methods are found and dispatched here, while ServiceStack
            // also dispatches Put, Patch, Any and other verb methods.
            return new[] { "Get", "Post", "Delete" }.Contains(name, StringComparer.OrdinalIgnoreCase);
        }

        private async Task Listen(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                var _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = new ListenerRequest(context.Request);
            var response = context.Response;
            object dto = null;
            _current = this;
            try
            {
                foreach (var filter in PreRequestFilters)
                {
                    // Filters receive a null response in this stub, whereas ServiceStack passes
                    // them the live IHttpResponse.
                    filter(request, null);
                }

                var segments = RestPath.Split(context.Request.Url.AbsolutePath);
                var matches = _routes.Paths.Select(p => new { Path = p, Variables = p.Match(segments) })
                    .Where(m => m.Variables != null).ToList();
                if (matches.Count == 0)
                {
                    Write(response, HttpStatusCode.NotFound, null);
                    return;
                }

                var match = matches.FirstOrDefault(m => m.Path.AllowsVerb(request.HttpMethod));
                if (match == null)
                {
                    Write(response, HttpStatusCode.MethodNotAllowed, null);
                    return;
                }

                dto = Bind(match.Path.RequestType, request, match.Variables);
                object result = Invoke(dto, request.HttpMethod);
                Write(response, result == null ? HttpStatusCode.NoContent : HttpStatusCode.OK, result);
            }
            catch (Exception e)
            {
                WriteError(response, request, dto, e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
            finally
            {
                _current = null;
                response.Close();
            }
        }

        /// <summary>Writes the error that the ServiceExceptionHandler makes of the exception.</summary>
        private void WriteError(HttpListenerResponse response, IHttpRequest request, object dto, Exception exception)
        {
            // There is no default handler here, so ServiceExceptionHandler must be set and must
            // return an IHttpError; ServiceStack builds its own error response when none is set.
            var error = (IHttpError)ServiceExceptionHandler(request, dto, exception);
            Write(response, error.StatusCode, error.Response);
        }

        /// <summary>The body first, then the query string, then the path variables.</summary>
        private static object Bind(Type requestType, ListenerRequest request, Dictionary<string, string> pathVariables)
        {
            string body = request.ReadBody();
            object dto = string.IsNullOrWhiteSpace(body)
                ? Activator.CreateInstance(requestType)
                : JsonConvert.DeserializeObject(body, requestType);

            var query = request.QueryString;
            var values = query.AllKeys.Where(k => k != null).Select(k => new KeyValuePair<string, string>(k, query[k]))
                .Concat(pathVariables);
            foreach (var pair in values)
            {
                var property = requestType.GetProperty(pair.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(dto, ConvertValue(pair.Value, property.PropertyType));
                }
            }

            return dto;
        }

        private static object ConvertValue(string value, Type type)
        {
            if (type == typeof(string))
            {
                return value;
            }

            var converter = TypeDescriptor.GetConverter(type);
            return converter.CanConvertFrom(typeof(string))
                ? converter.ConvertFromInvariantString(value)
                : JsonConvert.DeserializeObject(value, type);
        }

        private object Invoke(object dto, string verb)
        {
            Type serviceType;
            if (!_serviceTypes.TryGetValue(dto.GetType(), out serviceType))
            {
                throw new NotImplementedException("No service handles " + dto.GetType().Name);
            }

            var method = FindMethod(serviceType, verb, dto.GetType());
            if (method == null)
            {
                throw new NotImplementedException(string.Format("{0} has no {1} for {2}", serviceType.Name, verb, dto.GetType().Name));
            }

            // The service is built by Activator and needs a public parameterless constructor, and
            // nothing is injected into it. ServiceStack instead resolves and autowires services
            // from the container, so here dependencies come only through TryResolve on the
            // thread's Current host.
            object service = Activator.CreateInstance(serviceType);
            return method.Invoke(service, new[] { dto });
        }

        private static MethodInfo FindMethod(Type serviceType, string name, Type requestType)
        {
            return serviceType.GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m =>
                string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)
                && m.GetParameters().Length == 1
                && m.GetParameters()[0].ParameterType == requestType);
        }

        private static void Write(HttpListenerResponse response, HttpStatusCode statusCode, object body)
        {
            response.StatusCode = (int)statusCode;
            if (body == null)
            {
                return;
            }

            // The body is always JSON written by Json.NET. ServiceStack chooses the format from
            // the Accept header or the format parameter and serializes with ServiceStack.Text.
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private class ListenerRequest : IHttpRequest
        {
            private readonly HttpListenerRequest _request;

            public ListenerRequest(HttpListenerRequest request)
            {
                _request = request;
            }

            public string HttpMethod => _request.HttpMethod;
            public string AbsoluteUri => _request.Url.AbsoluteUri;
            public string RemoteIp => _request.RemoteEndPoint?.Address.ToString();
            public bool UseBufferedStream { get; set; }
            public System.Collections.Specialized.NameValueCollection QueryString => _request.QueryString;

            public string ReadBody()
            {
                if (!_request.HasEntityBody)
                {
                    return null;
                }

                using (var reader = new StreamReader(_request.InputStream, _request.ContentEncoding ?? Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
