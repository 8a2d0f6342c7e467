/*
 * Signals that the workflow host could not be reached. WorkflowClient raises it for download
 * errors while building its clients, missing endpoints and failed connections.
 */
using System;
using System.Globalization;

namespace Gateway.WorkflowService {
	public class UnreachableServiceException : Exception {
		private const string DefaultMessage = "The service hosting the workflow coult not be reached.";

		private UnreachableServiceException() { }
		private UnreachableServiceException(string message) { }
		public UnreachableServiceException(string message, Exception exception): base(message, exception) { }
		/// <summary>
		/// Uses the fixed default message and keeps the cause as InnerException.
		/// </summary>
		public UnreachableServiceException(Exception exception) : this(string.Format(CultureInfo.InvariantCulture, DefaultMessage), exception) { }
	}
}
