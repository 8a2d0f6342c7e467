using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace Workflow.Client {
	/// <summary>
	/// The body of every workflow operation: the instance key followed by the parameter elements.
	/// </summary>
	public class OperationParameters {
		public string WorkflowInstanceKey { get; set; }
		public XmlElement[] Any { get; set; }

		/// <summary>
		/// A SOAP 1.1 request whose body is the element {ns}name holding these parameters.
		/// </summary>
		internal Message ToMessage(string action, string name, string ns) {
			return Message.CreateMessage(MessageVersion.Soap11, action, new Body(this, name, ns));
		}

		/// <summary>
		/// Throws the fault that a reply carries as a FaultException (FaultException&lt;ExceptionDetail&gt;
		/// when its detail is an ExceptionDetail).
		/// </summary>
		internal static void CheckReply(Message reply) {
			using (reply) {
				if (reply.IsFault)
					throw FaultException.CreateFault(MessageFault.CreateFault(reply, int.MaxValue), reply.Headers.Action, typeof(ExceptionDetail));
			}
		}

		private class Body : BodyWriter {
			private readonly OperationParameters _parameters;
			private readonly string _name, _ns;

			public Body(OperationParameters parameters, string name, string ns) : base(true) {
				_parameters = parameters;
				_name = name;
				_ns = ns;
			}

			protected override void OnWriteBodyContents(XmlDictionaryWriter writer) {
				writer.WriteStartElement(_name, _ns);
				if (_parameters.WorkflowInstanceKey != null)
					writer.WriteElementString("WorkflowInstanceKey", _ns, _parameters.WorkflowInstanceKey);
				foreach (var element in _parameters.Any ?? new XmlElement[0])
					element.WriteTo(writer);
				writer.WriteEndElement();
			}
		}
	}
}
