/*
 * Self-hosted ServiceStack HTTP listener that serves the agent registration, listening, reporting
 * and routing endpoints. Init runs Configure, which places the outer dependency container into
 * Funq, maps request types to routes, buffers request streams and turns service exceptions into
 * HTTP errors. Start opens the listener, then resolves three services from the dependency
 * container, and Stop raises a flag that makes a Start still in progress skip its remaining steps.
 * Dispose also disposes the Funq container captured in Configure.
 */
namespace Gateway.Host
{
    using System;
    using System.Net;
    using Business;
    using Business.Listening;
    using Business.Reporting;
    using DependencyInjection;
    using Funq;
    using Container = Funq.Container;
    using ListeningService.Model;
    using ProjectBase.Tools.Logging.Wrapper;
    using RegistrationService.Model;
    using ReportingService.Model;
    using ReportingInfo = ReportingService.Model.ReportingInfo;
    using RoutingService.Model;
    using ServiceStack.Common.Web;
    using ServiceStack.ServiceHost;
    using ServiceStack.ServiceInterface.ServiceModel;
    using ServiceStack.WebHost.Endpoints;
    using ServiceStack.WebHost.Endpoints.Support;
    using WorkflowService;

    public class Host
        : AppHostHttpListenerBase
    {
        /// <summary>
        /// Public route paths; Configure maps the execute, cancel, notify, report and agents paths
        /// with them.
        /// </summary>
        public const string ExecuteRequestSuffixUrl = "/execute";
        public const string CancelRequestSuffixUrl = "/cancel";
        public const string NotifyRequestSuffixUrl = "/notify";
        public const string ReportingInfoSuffixUrl = "/report";
        public const string AgentsSuffixUrl = "/agents";

        /// <summary>
        /// Error codes sent to clients both as the HTTP status description and inside the
        /// ResponseStatus body.
        /// </summary>
        private const string DuplicatedInstanceKeyErrorCode = "Duplicated instance key";
        private const string InstanceNotFoundErrorCode = "Instance not found";
        private const string WorkflowVersionMismatchErrorCode = "Workflow version mismatch";
        private const string InternalErrorCode = "Internal error";
        private const string PersistenceErrorCode = "Persistence Error";
        private const string UnreachableServiceErrorCode = "Unreachable service";

        /// <summary>
        /// Set by Stop and checked by Start between steps, so a stop arriving during startup skips
        /// the remaining resolves.
        /// </summary>
        private bool _stopped;

        private Container _funqContainer;

        private readonly IContainer _dependencyContainer;

        private static readonly ILogger Logger = ProjectBase.Logging.LoggerHelper.GetLogger(typeof(Host));

        /// <summary>
        /// The name is only a label for the ServiceStack base; the assemblies are where it looks
        /// for services.
        /// </summary>
        public Host(IContainer container, params System.Reflection.Assembly[] assembliesWithServices)
            : base("StarterTemplate HttpListener", assembliesWithServices)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            _dependencyContainer = container;
        }

        public override void Configure(Container container)
        {
            // Configure IoC / Funq container
            _funqContainer = container;
            // The outer container is registered as a single instance in Funq, so any service can
            // have it injected.
            _funqContainer.Register(c => _dependencyContainer)
                .ReusedWithin(ReuseScope.Container);

            // Registration service entry points
            Routes
                .Add<UpdateAgentRequest>("/agents/{Id}", "POST")
                .Add<RegisterAgentRequest>(AgentsSuffixUrl, "POST")
                .Add<DeleteAgentRequest>("/agents/{Id}", "DELETE")
                .Add<AgentId>("/agents/{Id}", "GET")
                .Add<Agents>(AgentsSuffixUrl, "GET");

            // Listening service entry points
            Routes
                .Add<Listeners>("/listeners", "GET")
                .Add<Listener>("/listeners/{Name}", "GET")
                .Add<Events>("/events", "GET")
                .Add<NewEvent>("/events", "POST")
                .Add<Event>("/events/{Id}", "DELETE");

            // Reporting service entry points
            Routes
                .Add<ReportingInfo>(ReportingInfoSuffixUrl, "POST");

            // Routing service entry points
            Routes
                .Add<ExecuteRequest>(ExecuteRequestSuffixUrl, "POST")
                .Add<CancelRequest>(CancelRequestSuffixUrl, "POST")
                .Add<NotifyRequest>(NotifyRequestSuffixUrl, "POST");

            SetConfig(new EndpointHostConfig
            {
                WsdlServiceNamespace = "http://www.torbetor.example/XMLSchema/CommonBlocks/Workflow/Gateway",
                ServiceName = "WorkflowGateway"
            });

            // Inserted at index 0 so it runs before any other pre-request filter; a buffered
            // stream lets the request body be read more than once.
            PreRequestFilters.Insert(0, (httpReq, httpRes) => httpReq.UseBufferedStream = true);

            // Every exception from a service is logged with the method, URL and client IP, then
            // mapped to an HTTP error.
            ServiceExceptionHandler = (httpReq, request, exception) =>
            {
                Logger.LogErrorFormat(
                    "Could not process HTTP request '{0}' on {1} from {2}: {3}{4}",
                    httpReq.HttpMethod,
                    httpReq.AbsoluteUri,
                    httpReq.RemoteIp,
                    Environment.NewLine,
                    exception.ToString());

                return CreateHttpError(exception);
            };
        }

        public override void Start(string urlBase)
        {
            _stopped = false;
            base.Start(urlBase);

            // start services if needed
            if (_stopped)
            {
                return;
            }

            // Resolved only to create the services; the results are discarded. The order is
            // events, then reporting, then agents.
            _dependencyContainer.Resolve<IEventService>();

            if (_stopped)
            {
                return;
            }

            _dependencyContainer.Resolve<IReportingService>();

            if (_stopped)
            {
                return;
            }

            _dependencyContainer.Resolve<IAgentService>();
        }

        public override void Stop()
        {
            // The flag is raised before the listener closes, so a concurrent Start stops at its
            // next check.
            _stopped = true;
            base.Stop();
        }

        protected override void Dispose(bool disposing)
        {
            // The base class is disposed first, and then the Funq container.
            base.Dispose(disposing);
            // Configure assigns _funqContainer; a host that was never initialized has none.
            if (_funqContainer != null)
            {
                _funqContainer.Dispose();
            }
        }

        /// <summary>
        /// Checked in order: an existing IHttpError passes through unchanged; duplicate key gives
        /// 409, corrupt persistence 500, unreachable service 503, version mismatch and missing
        /// instance both 404, and anything else 500 with the internal error code.
        /// </summary>
        private IHttpError CreateHttpError(Exception e)
        {
            if (e is IHttpError)
            {
                return e as IHttpError;
            }

            var duplicatedInstanceKeyException = e as DuplicatedInstanceKeyException;
            if (duplicatedInstanceKeyException != null)
            {
                return new HttpError(
                    CreateExceptionResponse(duplicatedInstanceKeyException, DuplicatedInstanceKeyErrorCode),
                    HttpStatusCode.Conflict,
                    DuplicatedInstanceKeyErrorCode,
                    duplicatedInstanceKeyException.Message);
            }

            var persistenceCorruptException = e as PersistenceCorruptException;
            if (persistenceCorruptException != null)
            {
                return new HttpError(
                    CreateExceptionResponse(persistenceCorruptException, PersistenceErrorCode),
                    HttpStatusCode.InternalServerError,
                    PersistenceErrorCode,
                    persistenceCorruptException.Message);
            }

            var unreachableServiceException = e as UnreachableServiceException;
            if (unreachableServiceException != null)
            {
                return new HttpError(
                    CreateExceptionResponse(unreachableServiceException, UnreachableServiceErrorCode),
                    HttpStatusCode.ServiceUnavailable,
                    UnreachableServiceErrorCode,
                    unreachableServiceException.Message);
            }

            var workflowVersionMismatchException = e as WorkflowVersionMismatchException;
            if (workflowVersionMismatchException != null)
            {
                return new HttpError(
                    CreateExceptionResponse(workflowVersionMismatchException, WorkflowVersionMismatchErrorCode),
                    HttpStatusCode.NotFound,
                    WorkflowVersionMismatchErrorCode,
                    workflowVersionMismatchException.Message);
            }

            var instanceNotFoundException = e as InstanceNotFoundException;
            if (instanceNotFoundException != null)
            {
                return new HttpError(
                    CreateExceptionResponse(instanceNotFoundException, InstanceNotFoundErrorCode),
                    HttpStatusCode.NotFound,
                    InstanceNotFoundErrorCode,
                    instanceNotFoundException.Message);
            }

            return new HttpError(
                CreateExceptionResponse(e, InternalErrorCode),
                HttpStatusCode.InternalServerError,
                InternalErrorCode,
                e.Message);
        }

        private static ExceptionResponse CreateExceptionResponse(Exception e, string errorCode)
        {
            // The stack trace stays in the log; clients get the error code and message only.
            return new ExceptionResponse
            {
                ResponseStatus = DtoUtils.CreateResponseStatus(errorCode, e.Message)
            };
        }
    }

    /// <summary>
    /// Error body that carries the ResponseStatus, so ServiceStack serializes the error code and
    /// message for the client.
    /// </summary>
    public class ExceptionResponse : IHasResponseStatus
    {
        public ResponseStatus ResponseStatus { get; set; }
    }
}
