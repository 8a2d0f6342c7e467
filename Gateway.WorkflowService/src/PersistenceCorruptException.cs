/*
 * Reports failures of the persistence layer behind a fixed message. WorkflowClient raises it when
 * a fault message mentions an unknown stored procedure execution.
 */
using System;
using System.Globalization;

namespace Gateway.WorkflowService {
	public class PersistenceCorruptException : Exception {
		private const string DefaultMessage = "An error with the persistence service occurred.";
		/// <summary>
		/// Keeping the fault as InnerException preserves its original details.
		/// </summary>
		public PersistenceCorruptException(Exception innerException) : base(string.Format(CultureInfo.InvariantCulture,DefaultMessage), innerException) { }
		public PersistenceCorruptException(): base(string.Format(CultureInfo.InvariantCulture, DefaultMessage)) { }
	}
}
