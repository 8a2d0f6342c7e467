/*
 * Handles a ServiceStack POST of ReportingInfo by passing its agent name and info to an
 * IReportingService taken from a dependency container. Both constructors end in Init, so the
 * service is resolved before Post can run.
 */
using System;
using ProjectBase.Logging;
using Gateway.Business.Reporting;
using ServiceStack.ServiceInterface;
using ProjectBase.Tools.Logging.Wrapper;
using Gateway.ReportingService.Model;
using ReportingInfo = Gateway.ReportingService.Model.ReportingInfo;
using Gateway.DependencyInjection;

namespace Gateway.ReportingService
{
    public class Service : ServiceStack.ServiceInterface.Service
    {
        #region Constructors
        public Service()
        {
            var container = base.TryResolve<IContainer>();

            // When the container cannot be resolved, construction fails at once rather than
            // leaving _reportingService unset for later requests.
            if (container == null)
            {
                throw new InvalidOperationException("Could not resolve the container. Check your configuration.");
            }

            Init(container);
        }

        public Service(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            Init(container);
        }
        #endregion

        public object Post(ReportingInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // The empty ReportingInfoResponse is returned only after Report finishes. An exception
            // from Report reaches the caller.
            _reportingService.Report(info.AgentName, info.Info);

            return new ReportingInfoResponse();
        }

        #region Private methods
        private void Init(IContainer container)
        {
            _container = container;
            // The service is resolved once per Service instance and kept for every Post call on
            // it.
            _reportingService = _container.Resolve<IReportingService>();
        }
        #endregion

        #region Member variables
        private static readonly ILogger Logger = LoggerHelper.GetLogger(typeof(Service));
        private IContainer _container;
        private IReportingService _reportingService;
        #endregion
    }
}
