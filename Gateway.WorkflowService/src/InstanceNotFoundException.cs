/*
 * Signals that no workflow instance exists for a key. WorkflowClient raises it when a service
 * fault carries the code name InstanceNotFound.
 */
using System;
using System.Globalization;

namespace Gateway.WorkflowService {
	public class InstanceNotFoundException: Exception {
		private const string DefaultMessageFmt = "No instance could be found with the provided instance key: '{0}'";
		public string InstanceKey { get; private set; }
		private InstanceNotFoundException() {}
		private InstanceNotFoundException(string message, Exception exception) {}
		/// <summary>
		/// The default message embeds the key, formatted with the invariant culture, and the key
		/// stays readable through InstanceKey.
		/// </summary>
		public InstanceNotFoundException(string instanceKey): this(instanceKey, string.Format(CultureInfo.InvariantCulture, DefaultMessageFmt, instanceKey)) { }
		public InstanceNotFoundException(string instanceKey, string message): base(message) { InstanceKey = instanceKey; }
	}
}
