/*
 * Factory contract that creates a workflow client bound to a service address.
 */
using System;

namespace Gateway.WorkflowService {
	public interface IWorkflowService {
		IWorkflowClient CreateClient(Uri uri);
	}
}
