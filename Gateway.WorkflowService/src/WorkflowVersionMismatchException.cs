/*
 * Signals that a persisted workflow instance matches none of the hosted workflow services.
 * WorkflowClient raises it from the matching fault message.
 */
using System;
using System.Globalization;

namespace Gateway.WorkflowService {
	public class WorkflowVersionMismatchException: Exception {
		private const string DefaultMessage = "Persisted workflow does not have same version as hosted workflow";
		/// <summary>
		/// The message has no placeholders, so formatting returns it unchanged.
		/// </summary>
		public WorkflowVersionMismatchException(Exception innerException): base(string.Format(CultureInfo.InvariantCulture, DefaultMessage), innerException) { }
		public WorkflowVersionMismatchException() : base(string.Format(CultureInfo.InvariantCulture, DefaultMessage)) { }
	}
}
