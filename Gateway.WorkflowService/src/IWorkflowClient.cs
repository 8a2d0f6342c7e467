/*
 * Defines the disposable client contract for starting, resuming (from an XML string or a
 * Dictionary) and cancelling a workflow instance identified by its key.
 */
using System;
using ProjectBase.Configuration;

namespace Gateway.WorkflowService {
	public interface IWorkflowClient: IDisposable {
		void Execute(string parameters, string workflowInstanceKey);
		void Resume(Dictionary dictionary, string workflowInstanceKey, string callbackOperation);
		void Resume(string parameters, string workflowInstanceKey, string callbackOperation);
		void Cancel(string parameters, string workflowInstanceKey);
	}
}
