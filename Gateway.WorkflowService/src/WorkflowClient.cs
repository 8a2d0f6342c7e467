/*
 * Wraps two service clients behind IWorkflowClient: one for Execute and Cancel, and a dynamic one
 * for Resume. Each call parses its parameters into an XML element and sends it with the instance
 * key. On failure it logs the error and passes it to TryGenerateSpecificException, which maps
 * known faults and network errors to this namespace's exceptions; anything else is rethrown
 * unchanged. Only Execute goes through the shared Locker, keyed by instance key. Each instance
 * owns both clients and must be disposed.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.Xml.Linq;
using ProjectBase.Configuration;
using ProjectBase.Logging;
using ProjectBase.Threading;
using ProjectBase.Tools.Logging.Wrapper;
using ProjectBase.Utils;
using Workflow.Client;

namespace Gateway.WorkflowService {
	internal class WorkflowClient : IWorkflowClient {
		private static readonly ILogger Logger = LoggerHelper.GetLogger(typeof(WorkflowClient));

		/// <summary>
		/// Serves Execute and Cancel. Dispose closes or aborts it depending on its communication
		/// state.
		/// </summary>
		private readonly global::Workflow.Client.WorkflowClient _workflowClient;
		/// <summary>
		/// Built from the service's single-file WSDL and used by both Resume overloads.
		/// </summary>
		private readonly ResumeWorkflowDynamicClient _workflowResumeClient;
		/// <summary>
		/// A WebException whose message does not match is rethrown as it is.
		/// </summary>
		public WorkflowClient(Uri uri) {
			try {
				// Open, send and close timeouts are all 30 seconds on a basic HTTP binding.
				_workflowClient = new global::Workflow.Client.WorkflowClient(
					new BasicHttpBinding {
						CloseTimeout = new TimeSpan(0, 0, 30), 
						SendTimeout = new TimeSpan(0,0,30),
						OpenTimeout = new TimeSpan(0,0,30)
					},
					new EndpointAddress(uri));

				_workflowResumeClient = new ResumeWorkflowDynamicClient(new Uri(uri, "?singleWsdl"));
			} catch(WebException exc) {
				// Only a message beginning with this English download-error text is mapped to
				// UnreachableServiceException.
				if (exc.Message.StartsWith("There was an error downloading"))
					throw new UnreachableServiceException(exc);
				throw;
			}
		}
		/// <summary>
		/// Both helpers are created on first use and shared by every instance. Lazy's default mode
		/// makes that creation thread-safe.
		/// </summary>
		private static readonly Lazy<XmlHelper<Dictionary>> XmlHelper = new Lazy<XmlHelper<Dictionary>>(() => new XmlHelper<Dictionary>());
		private static readonly Lazy<Locker> Locker = new Lazy<Locker>(() => new Locker());

		public void Execute(string parameters, string workflowInstanceKey) {
			// Parsing happens before the try, so an ArgumentException for bad parameters is
			// neither logged nor mapped.
			var  node = ParseParameters(parameters);
			try {
				// Only Execute passes through Locker.SynchronizeAction, using the instance key;
				// Cancel and Resume call the service directly.
				Locker.Value.SynchronizeAction(workflowInstanceKey, () => _workflowClient.Execute(new OperationParameters {WorkflowInstanceKey = workflowInstanceKey, Any = new[] {node}}));
			} catch (Exception exception) {
				Logger.LogErrorFormat("Error while calling 'Execute' on WorkflowClient with instance key '{0}': {1}", workflowInstanceKey, exception);

				Exception specificException;
				// A mapped exception replaces the original. The original travels on as
				// InnerException, except for the instance-not-found and duplicate-key cases.
				// Otherwise, throw; rethrows the original with its stack trace intact.
				if (TryGenerateSpecificException(exception, workflowInstanceKey, out specificException))
					throw specificException;
				
				throw;
			}
		}
		public void Cancel(string parameters, string workflowInstanceKey) {
			var node = ParseParameters(parameters);
			try {
				_workflowClient.Cancel(new OperationParameters { WorkflowInstanceKey = workflowInstanceKey, Any = new[] { node } });
			} catch (Exception exception) {
				Logger.LogErrorFormat("Error while calling 'Cancel' on WorkflowClient with instance key '{0}': {1}", workflowInstanceKey, exception);

				Exception specificException;
				if (TryGenerateSpecificException(exception, workflowInstanceKey, out specificException))
					throw specificException;

				throw;
			}
		}
		public void Resume(string parameters, string workflowInstanceKey, string callbackOperation) {
			var node = ParseParameters(parameters);
			try {
				_workflowResumeClient.Resume(callbackOperation, workflowInstanceKey, new[] { node });
			} catch (Exception exception) {
				Logger.LogErrorFormat("Error while calling 'Resume' on WorkflowClient with instance key '{0}': {1}", workflowInstanceKey, exception);

				Exception specificException;
				if (TryGenerateSpecificException(exception, workflowInstanceKey, out specificException))
					throw specificException;

				throw;
			}
		}
		public void Resume(Dictionary dictionary, string workflowInstanceKey, string callbackOperation) {
			// The dictionary is serialized to an XML string and then parsed like the string
			// overload, so both overloads send the same kind of element.
			var node = ParseParameters(XmlHelper.Value.Serialize(dictionary, false));
			try {
				_workflowResumeClient.Resume(callbackOperation, workflowInstanceKey, new[] {node});
			} catch (Exception exception) {
				Logger.LogErrorFormat("Error while calling 'Resume' on WorkflowClient with instance key '{0}': {1}", workflowInstanceKey, exception);

				Exception specificException;
				if (TryGenerateSpecificException(exception, workflowInstanceKey, out specificException))
					throw specificException;

				throw;
			}
		}

		/// <summary>
		/// A faulted channel cannot be closed, so it is aborted instead.
		/// </summary>
		public void Dispose() {
			if (_workflowClient.State == CommunicationState.Faulted)
				_workflowClient.Abort();
			else
				_workflowClient.Close();
			// The resume client is disposed after the main client is closed or aborted.
			_workflowResumeClient.Dispose();
		}

		private static System.Xml.XmlElement ParseParameters(string parameters) {
			try {
				// Null, empty or malformed XML, and any conversion failure, all surface as
				// ArgumentException with the cause as InnerException.
				return XElement.Parse(parameters).ToXmlElement();
			} catch (Exception exception) {
				throw new ArgumentException("Invalid parameters", exception);
			}
		}

		/// <summary>
		/// Generates a specific exception based upon a generic exception.
		/// </summary>
		/// <param name="genericException">The original generic exception.</param>
		/// <param name="workflowInstanceKey">The instance key being used when performing the workflow call.</param>
		/// <param name="specificException">The specific exception generated from the generic one.</param>
		/// <returns><see langword="true"/> if the generic exception was "identified" and a specific one was generated, otherwise <see langword="false"/>.</returns>
		private static bool TryGenerateSpecificException(Exception genericException, string workflowInstanceKey, out Exception specificException) {
			// Checks run in a fixed order and the first match wins.
			// FaultException<ExceptionDetail> derives from FaultException, so a detail fault is
			// first tested by the code and message checks.
			specificException = null;
			var faultException = genericException as FaultException;
			if(faultException != null) {
				// Code can be null, so it is tested before its name is compared.
				if(faultException.Code != null  && faultException.Code.Name == "InstanceNotFound")
					specificException = new InstanceNotFoundException(workflowInstanceKey);

				else if(faultException.Message.Contains("Stored procedure returned unknown execution"))
					specificException = new PersistenceCorruptException(faultException);

				else if(faultException.Message.Contains("the loaded instance does not match any of the hosted WorkflowServices"))
					specificException = new WorkflowVersionMismatchException(faultException);
			}
			if (specificException != null)
				return true;

			var exceptionDetailFaultException = genericException as FaultException<ExceptionDetail>;
			// Reached only when no FaultException rule matched. The collision is recognized by the
			// type name of the inner exception in the fault detail, so each link in the chain is
			// null-checked first.
			if(exceptionDetailFaultException != null && exceptionDetailFaultException.Detail != null && exceptionDetailFaultException.Detail.InnerException != null && exceptionDetailFaultException.Detail.InnerException.Type == "System.Runtime.DurableInstancing.InstanceKeyCollisionException") {
				specificException = new DuplicatedInstanceKeyException(workflowInstanceKey);
				return true;
			}

			var endpointNotFoundException = genericException as EndpointNotFoundException;
			if (endpointNotFoundException != null)
				specificException = new UnreachableServiceException(endpointNotFoundException);
			if (specificException != null)
				return true;

			var webException = genericException as WebException;
			// Only a WebException wrapping another WebException with exactly this text counts; any
			// other WebException falls through to false.
			if (webException != null && webException.InnerException != null && webException.InnerException is WebException && webException.InnerException.Message == "Unable to connect to the remote server")
				specificException = new UnreachableServiceException(webException);
			if (specificException != null)
				return true;

			// False tells the caller to rethrow the original exception unchanged.
			return false;
		}
	}
}
