/*
 * Signals that a workflow instance with the requested key already exists. WorkflowClient raises it
 * when a service fault reports an instance key collision.
 */
using System;
using System.Globalization;

namespace Gateway.WorkflowService {
	public class DuplicatedInstanceKeyException: Exception {
		private const string DefaultMessageFmt = "An instance with the provided instance key '{0}' already exists.";

		public string InstanceKey { get; private set; }
		private DuplicatedInstanceKeyException() {}
		private DuplicatedInstanceKeyException(string message, Exception exception) {}
		/// <summary>
		/// Builds the default message with the invariant culture and hands it to the two-argument
		/// constructor, which stores the key.
		/// </summary>
		public DuplicatedInstanceKeyException(string instanceKey): this(instanceKey, string.Format(CultureInfo.InvariantCulture, DefaultMessageFmt, instanceKey)) { }
		public DuplicatedInstanceKeyException(string instanceKey, string message): base(message) { InstanceKey = instanceKey; }
	}
}
