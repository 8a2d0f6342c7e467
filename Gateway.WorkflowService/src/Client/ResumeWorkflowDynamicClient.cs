using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.Linq;

namespace Workflow.Client {
	/// <summary>
	/// An untyped contract: the request message carries its own action.
	/// </summary>
	[ServiceContract]
	public interface IResumeWorkflow {
		[OperationContract(Action = "*", ReplyAction = "*")]
		Message Resume(Message request);
	}

	/// <summary>
	/// Sends resume operations as the service's single-file WSDL describes them: the SOAP action,
	/// the body element and the endpoint address all come from the WSDL.
	/// </summary>
	public class ResumeWorkflowDynamicClient : IDisposable {
		private static readonly XNamespace Wsdl = "http://schemas.xmlsoap.org/wsdl/", WsdlSoap = "http://schemas.xmlsoap.org/wsdl/soap/";
		private readonly XElement _wsdl;
		private readonly ChannelFactory<IResumeWorkflow> _factory;

		/// <summary>
		/// Downloads the WSDL; a failed download is a WebException "There was an error downloading '...'".
		/// </summary>
		public ResumeWorkflowDynamicClient(Uri wsdlUri) {
			try {
				using (var webClient = new WebClient())
					_wsdl = XElement.Parse(webClient.DownloadString(wsdlUri));
			} catch (WebException exception) {
				throw new WebException(string.Format("There was an error downloading '{0}'.", wsdlUri), exception, exception.Status, exception.Response);
			}
			var address = _wsdl.Elements(Wsdl + "service").Elements(Wsdl + "port").Elements(WsdlSoap + "address").First();
			_factory = new ChannelFactory<IResumeWorkflow>(new BasicHttpBinding(), new EndpointAddress((string)address.Attribute("location")));
		}

		public void Resume(string operation, string workflowInstanceKey, XmlElement[] parameters) {
			var bindingOperation = Named(_wsdl.Elements(Wsdl + "binding").Elements(Wsdl + "operation"), operation);
			var portOperation = Named(_wsdl.Elements(Wsdl + "portType").Elements(Wsdl + "operation"), operation);
			if (bindingOperation == null || portOperation == null)
				throw new InvalidOperationException(string.Format("The service does not describe the operation '{0}'.", operation));
			var input = Named(_wsdl.Elements(Wsdl + "message"), Resolve(portOperation.Element(Wsdl + "input"), "message").LocalName);
			var element = Resolve(input.Element(Wsdl + "part"), "element");
			var action = (string)bindingOperation.Element(WsdlSoap + "operation").Attribute("soapAction");

			var request = new OperationParameters { WorkflowInstanceKey = workflowInstanceKey, Any = parameters }.ToMessage(action, element.LocalName, element.NamespaceName);
			var channel = _factory.CreateChannel();
			try {
				OperationParameters.CheckReply(channel.Resume(request));
				((IClientChannel)channel).Close();
			} catch {
				((IClientChannel)channel).Abort();
				throw;
			}
		}

		public void Dispose() {
			_factory.Close();
		}

		private static XElement Named(System.Collections.Generic.IEnumerable<XElement> elements, string name) {
			return elements.FirstOrDefault(e => (string)e.Attribute("name") == name);
		}

		/// <summary>
		/// Reads a QName-valued attribute such as "tns:Execute".
		/// </summary>
		private static XName Resolve(XElement element, string attribute) {
			var value = (string)element.Attribute(attribute);
			var colon = value.IndexOf(':');
			var ns = colon < 0 ? element.GetDefaultNamespace() : element.GetNamespaceOfPrefix(value.Substring(0, colon));
			return ns + value.Substring(colon + 1);
		}
	}
}
