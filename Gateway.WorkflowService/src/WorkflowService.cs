/*
 * Default factory. Each call builds a new WorkflowClient, which the caller owns and disposes.
 */
using System;

namespace Gateway.WorkflowService {
	public class WorkflowService : IWorkflowService {
		public IWorkflowClient CreateClient(Uri uri) {
			return new WorkflowClient(uri);
		}
	}
}
