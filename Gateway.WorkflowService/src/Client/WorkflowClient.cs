using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Workflow.Client {
	/// <summary>
	/// The fixed operations of a workflow service; bodies are written and read by OperationParameters.
	/// </summary>
	[ServiceContract(Namespace = WorkflowClient.Namespace, Name = "IWorkflow")]
	public interface IWorkflow {
		[OperationContract(Action = WorkflowClient.Namespace + "IWorkflow/Execute", ReplyAction = "*")]
		Message Execute(Message request);
		[OperationContract(Action = WorkflowClient.Namespace + "IWorkflow/Cancel", ReplyAction = "*")]
		Message Cancel(Message request);
	}

	/// <summary>
	/// Proxy for Execute and Cancel; a fault reply is thrown as FaultException.
	/// </summary>
	public class WorkflowClient : ClientBase<IWorkflow> {
		public const string Namespace = "http://tempuri.org/";

		public WorkflowClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

		public void Execute(OperationParameters parameters) {
			OperationParameters.CheckReply(Channel.Execute(parameters.ToMessage(Namespace + "IWorkflow/Execute", "Execute", Namespace)));
		}

		public void Cancel(OperationParameters parameters) {
			OperationParameters.CheckReply(Channel.Cancel(parameters.ToMessage(Namespace + "IWorkflow/Cancel", "Cancel", Namespace)));
		}
	}
}
