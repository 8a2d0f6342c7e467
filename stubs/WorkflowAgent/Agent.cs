// Stands in for a remote workflow agent: a SOAP workflow service on another machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace WorkflowAgent
{
    /// <summary>
    /// A SOAP 1.1 workflow service on http://localhost:{port}/: Execute starts an instance by key,
    /// Cancel ends it, the named resume operations reach a live one. Each call is printed as one line.
    /// </summary>
    public class Agent
    {
        public const string Namespace = "http://tempuri.org/";
        private static readonly XNamespace Tns = Namespace, Soap = "http://schemas.xmlsoap.org/soap/envelope/",
            Wsdl = "http://schemas.xmlsoap.org/wsdl/", WsdlSoap = "http://schemas.xmlsoap.org/wsdl/soap/",
            Xs = "http://www.w3.org/2001/XMLSchema", Xsi = "http://www.w3.org/2001/XMLSchema-instance",
            Detail = "http://schemas.datacontract.org/2004/07/System.ServiceModel";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string[] _operations;
        private readonly TextWriter _output;
        private readonly HashSet<string> _instances = new HashSet<string>();
        private readonly int _port;

        public Agent(int port, IEnumerable<string> resumeOperations, TextWriter output)
        {
            _port = port;
            _operations = new[] { "Execute", "Cancel" }.Concat(resumeOperations).Distinct().ToArray();
            _output = output;
            _listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            Print("Listening on http://localhost:{0}/ operations: {1}", _port, string.Join(", ", _operations));
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(context); }
                catch (Exception exception) { Print("Error: {0}", exception.Message); }
                finally { context.Response.Close(); }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.HttpMethod == "GET" && request.Url.Query.IndexOf("wsdl", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                Print("GET {0}", request.Url.PathAndQuery);
                Write(context.Response, 200, CreateWsdl(request.Url.GetLeftPart(UriPartial.Authority) + "/"));
                return;
            }
            XElement body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = XDocument.Load(reader).Root.Element(Soap + "Body").Elements().First();
            var action = (request.Headers["SOAPAction"] ?? "").Trim('"');
            var operation = action.Substring(action.LastIndexOf('/') + 1);
            var key = (string)body.Element(Tns + "WorkflowInstanceKey");
            var parameters = string.Concat(body.Elements().Where(e => e.Name != Tns + "WorkflowInstanceKey")
                .Select(Show));
            var fault = Dispatch(operation, key);
            Print("{0} {1} {2}{3}", operation, key, parameters, fault == null ? "" : " -> fault " + fault.Element("faultcode").Value);
            Write(context.Response, fault == null ? 200 : 500, Envelope(fault ?? new XElement(Tns + (operation + "Response"))));
        }

        /// <summary>A parameter element as it was sent, without the xmlns="" that kept it out of the body's namespace.</summary>
        private static string Show(XElement element)
        {
            var copy = new XElement(element);
            copy.Attributes().Where(a => a.IsNamespaceDeclaration && a.Value.Length == 0).Remove();
            return copy.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>Applies the call to the instances; returns the SOAP fault to answer, or null.</summary>
        private XElement Dispatch(string operation, string key)
        {
            lock (_instances)
            {
                if (operation == "Execute")
                    return _instances.Add(key) ? null : Fault("InternalServiceFault",
                        string.Format("The instance key '{0}' is already associated with an instance.", key),
                        "System.Runtime.DurableInstancing.InstanceKeyCollisionException");
                if (!(operation == "Cancel" ? _instances.Remove(key) : _instances.Contains(key)))
                    return Fault("InstanceNotFound", string.Format("No instance is associated with the instance key '{0}'.", key), null);
                return null;
            }
        }

        private static XElement Fault(string code, string reason, string innerType)
        {
            var fault = new XElement(Soap + "Fault",
                new XElement("faultcode", new XAttribute(XNamespace.Xmlns + "a", Namespace), "a:" + code),
                new XElement("faultstring", reason));
            if (innerType != null)
                fault.Add(new XElement("detail", new XElement(Detail + "ExceptionDetail", new XAttribute(XNamespace.Xmlns + "i", Xsi),
                    DetailMembers(new XElement(Detail + "InnerException", DetailMembers(null, reason, innerType)), reason, "System.ServiceModel.FaultException"))));
            return fault;
        }

        /// <summary>The members of a serialized System.ServiceModel.ExceptionDetail, in their order.</summary>
        private static object[] DetailMembers(XElement inner, string message, string type)
        {
            Func<string, XElement> nil = name => new XElement(Detail + name, new XAttribute(Xsi + "nil", true));
            return new object[] { nil("HelpLink"), inner ?? nil("InnerException"), new XElement(Detail + "Message", message), nil("StackTrace"), new XElement(Detail + "Type", type) };
        }

        /// <summary>Describes every operation as a request/reply taking tns:OperationParameters.</summary>
        private XElement CreateWsdl(string address)
        {
            return new XElement(Wsdl + "definitions", new XAttribute("targetNamespace", Namespace), new XAttribute(XNamespace.Xmlns + "wsdl", Wsdl),
                new XAttribute(XNamespace.Xmlns + "soap", WsdlSoap), new XAttribute(XNamespace.Xmlns + "xs", Xs), new XAttribute(XNamespace.Xmlns + "tns", Tns),
                new XElement(Wsdl + "types", new XElement(Xs + "schema", new XAttribute("elementFormDefault", "qualified"), new XAttribute("targetNamespace", Namespace),
                    new XElement(Xs + "complexType", new XAttribute("name", "OperationParameters"), new XElement(Xs + "sequence",
                        new XElement(Xs + "element", new XAttribute("minOccurs", 0), new XAttribute("name", "WorkflowInstanceKey"), new XAttribute("type", "xs:string")),
                        new XElement(Xs + "any", new XAttribute("minOccurs", 0), new XAttribute("maxOccurs", "unbounded"), new XAttribute("processContents", "lax")))),
                    _operations.Select(o => new[] {
                        new XElement(Xs + "element", new XAttribute("name", o), new XAttribute("type", "tns:OperationParameters")),
                        new XElement(Xs + "element", new XAttribute("name", o + "Response"), new XElement(Xs + "complexType")) }))),
                _operations.Select(o => new[] {
                    new XElement(Wsdl + "message", new XAttribute("name", "IWorkflow_" + o + "_InputMessage"),
                        new XElement(Wsdl + "part", new XAttribute("name", "parameters"), new XAttribute("element", "tns:" + o))),
                    new XElement(Wsdl + "message", new XAttribute("name", "IWorkflow_" + o + "_OutputMessage"),
                        new XElement(Wsdl + "part", new XAttribute("name", "parameters"), new XAttribute("element", "tns:" + o + "Response"))) }),
                new XElement(Wsdl + "portType", new XAttribute("name", "IWorkflow"), _operations.Select(o => new XElement(Wsdl + "operation", new XAttribute("name", o),
                    new XElement(Wsdl + "input", new XAttribute("message", "tns:IWorkflow_" + o + "_InputMessage")),
                    new XElement(Wsdl + "output", new XAttribute("message", "tns:IWorkflow_" + o + "_OutputMessage"))))),
                new XElement(Wsdl + "binding", new XAttribute("name", "BasicHttpBinding_IWorkflow"), new XAttribute("type", "tns:IWorkflow"),
                    new XElement(WsdlSoap + "binding", new XAttribute("transport", "http://schemas.xmlsoap.org/soap/http")),
                    _operations.Select(o => new XElement(Wsdl + "operation", new XAttribute("name", o),
                        new XElement(WsdlSoap + "operation", new XAttribute("soapAction", Namespace + "IWorkflow/" + o), new XAttribute("style", "document")),
                        new XElement(Wsdl + "input", new XElement(WsdlSoap + "body", new XAttribute("use", "literal"))),
                        new XElement(Wsdl + "output", new XElement(WsdlSoap + "body", new XAttribute("use", "literal")))))),
                new XElement(Wsdl + "service", new XAttribute("name", "WorkflowService"),
                    new XElement(Wsdl + "port", new XAttribute("name", "BasicHttpBinding_IWorkflow"), new XAttribute("binding", "tns:BasicHttpBinding_IWorkflow"),
                        new XElement(WsdlSoap + "address", new XAttribute("location", address)))));
        }

        private XElement Envelope(XElement body)
        {
            return new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", body));
        }

        private void Write(HttpListenerResponse response, int status, XElement content)
        {
            var bytes = Encoding.UTF8.GetBytes(content.ToString(SaveOptions.DisableFormatting));
            response.StatusCode = status;
            response.ContentType = "text/xml; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private void Print(string format, params object[] args)
        {
            lock (_output)
            {
                _output.WriteLine(format, args);
                _output.Flush();
            }
        }
    }
}
