// Stand-in for ServiceStack v3 (not served): error DTOs, HttpError and the request seen by filters and handlers.
namespace ServiceStack.ServiceInterface.ServiceModel
{
    public class ResponseStatus
    {
        public string ErrorCode { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
    }

    public interface IHasResponseStatus
    {
        ResponseStatus ResponseStatus { get; set; }
    }

    public static class DtoUtils
    {
        public static ResponseStatus CreateResponseStatus(string errorCode, string errorMessage)
        {
            return new ResponseStatus { ErrorCode = errorCode, Message = errorMessage };
        }
    }
}

namespace ServiceStack.ServiceHost
{
    using System.Net;

    /// <summary>An error answer: its status code, and the DTO written as the body.</summary>
    public interface IHttpError
    {
        HttpStatusCode StatusCode { get; }
        string ErrorCode { get; }
        string Message { get; }
        object Response { get; }
    }

    public interface IHttpRequest
    {
        string HttpMethod { get; }
        string AbsoluteUri { get; }
        string RemoteIp { get; }

        /// <summary>Taken only: the body is read once, by the binding of the request DTO.</summary>
        bool UseBufferedStream { get; set; }
    }

    /// <summary>The response handed to the pre-request filters (the gateway's filters don't use it).</summary>
    public interface IHttpResponse
    {
    }
}

namespace ServiceStack.Common.Web
{
    using System;
    using System.Net;
    using ServiceHost;

    public class HttpError : Exception, IHttpError
    {
        public HttpError(object responseDto, HttpStatusCode statusCode, string errorCode, string errorMessage)
            : base(errorMessage)
        {
            Response = responseDto;
            StatusCode = statusCode;
            ErrorCode = errorCode;
        }

        public HttpStatusCode StatusCode { get; }
        public string ErrorCode { get; }
        public object Response { get; }
    }
}

namespace ServiceStack.ServiceInterface
{
    using System;
    using WebHost.Endpoints.Support;

    /// <summary>Base of the gateway's services; the host creates one per request.</summary>
    public abstract class Service
    {
        /// <summary>Resolves from the container of the host that is creating this service.</summary>
        public T TryResolve<T>()
        {
            var host = HttpListenerBase.Current;
            return host == null ? default(T) : host.Container.TryResolve<T>();
        }
    }
}
