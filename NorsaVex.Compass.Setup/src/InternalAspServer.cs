/*
 * Serves the setup service over HTTP on the loopback address inside the client process. The
 * constructor builds a SoapDispatcher that pairs each SOAP-described method of the SetupServer
 * proxy class with the same-named method of a LocalSetupService working on DataDirectory. Start
 * binds a listener, falling back to a free port when the requested one is taken, and runs an
 * accept loop on a background thread that passes each request to the thread pool. Handle unwraps
 * the envelope and lets the dispatcher deserialize the call, invoke the service and serialize the
 * answer; any error becomes a SOAP fault with status 500.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using log4net;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup
{
    /// <summary>
    /// Hosts a setup web application of this PC in the client process, on the loopback address:
    /// http://localhost:port/virtualPath/. It answers the setup service contract (ISetupServer, SOAP
    /// 1.2 or 1.1, document/literal, the operations of the SetupServer client) from the files of
    /// LocalSetupService under physicalDirectory/App_Data. Replaces ASP.NET hosting (AspHosting.dll),
    /// which does not run here.
    /// </summary>
    public class InternalAspServer
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(InternalAspServer));

        /// <summary>
        /// The request's content type picks which of these namespaces the reply envelope uses.
        /// </summary>
        private const string Soap12Namespace = "http://www.w3.org/2003/05/soap-envelope";
        private const string Soap11Namespace = "http://schemas.xmlsoap.org/soap/envelope/";

        private readonly string virtualPath;
        /// <summary>
        /// Listen overwrites this with the port actually bound, so Start returns the real port even
        /// after falling back.
        /// </summary>
        private string port;
        private HttpListener listener;
        private readonly SoapDispatcher dispatcher;

        public InternalAspServer(string physicalDirectory, string port, string virtualPath)
        {
            this.port = port;
            this.virtualPath = virtualPath.TrimEnd('/');
            DataDirectory = Path.Combine(physicalDirectory, "App_Data");
            // Reflection and serializer generation happen once here, not on each request.
            dispatcher = new SoapDispatcher(typeof(SetupServer), new LocalSetupService(DataDirectory));
        }

        /// <summary>Where the hosted setup service keeps its files.</summary>
        public string DataDirectory { get; private set; }

        private Thread accept;

        /// <summary>
        /// Starts listening on the given port, or on a free one when it is taken, and returns the
        /// port used.
        /// </summary>
        public string Start()
        {
            try
            {
                listener = Listen(int.Parse(port));
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is SocketException)
            {
                // Only listener and socket errors lead to the fallback port.
                log.Warn("Port " + port + " is taken (" + ex.Message + "); using a free port for " + virtualPath);
                listener = Listen(FreePort());
            }
            // A background thread does not keep the process alive; the listener is passed as state
            // so the loop keeps using this instance.
            accept = new Thread(Accept) { IsBackground = true, Name = "InternalAspServer" + virtualPath };
            accept.Start(listener);
            log.Info("Setup service " + virtualPath + " on http://localhost:" + port + virtualPath + "/ (" + DataDirectory + ")");
            return port;
        }

        public void Stop()
        {
            if (listener != null && listener.IsListening)
            {
                // Stop clears IsListening, which Close alone leaves set on Mono, so the accept
                // loop ends instead of spinning on a closed listener; Stop returns once it has.
                listener.Stop();
                listener.Close();
                accept.Join();
            }
        }

        private HttpListener Listen(int portNumber)
        {
            HttpListener l = new HttpListener();
            // Both host forms are registered so clients using either name reach the same listener.
            l.Prefixes.Add("http://localhost:" + portNumber + virtualPath + "/");
            l.Prefixes.Add("http://127.0.0.1:" + portNumber + virtualPath + "/");
            l.Start();
            // The port is recorded only after Start has succeeded on it.
            port = portNumber.ToString();
            return l;
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port; the probe is stopped right away
            // so the HttpListener can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int free = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return free;
        }

        private void Accept(object state)
        {
            HttpListener l = (HttpListener)state;
            while (l.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives and throws once the listener is
                    // stopped.
                    context = l.GetContext();
                }
                catch (Exception)
                {
                    // An exception after stopping ends the loop; any other failed accept is
                    // skipped.
                    if (!l.IsListening) return;
                    continue;
                }
                // Each request runs on the thread pool, so a slow call does not hold up accepting
                // the next one.
                ThreadPool.QueueUserWorkItem(c => Handle((HttpListenerContext)c), context);
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            string contentType = context.Request.ContentType ?? string.Empty;
            // E.g. "application/soap+xml; charset=utf-8" selects SOAP 1.2, while "text/xml;
            // charset=utf-8" or no content type selects 1.1.
            bool soap12 = contentType.StartsWith("application/soap+xml", StringComparison.OrdinalIgnoreCase);
            string envelopeNs = soap12 ? Soap12Namespace : Soap11Namespace;
            // The reply is built in memory so its length is known for ContentLength64 and the
            // status can still be chosen after dispatch; UTF8Encoding(false) writes no byte-order
            // mark.
            MemoryStream body = new MemoryStream();
            XmlWriter writer = XmlWriter.Create(body, new XmlWriterSettings { Encoding = new UTF8Encoding(false) });
            writer.WriteStartDocument();
            // Envelope and Body are opened before the try so a result and a fault both land inside
            // them; they are closed after the catch.
            writer.WriteStartElement("soap", "Envelope", envelopeNs);
            writer.WriteStartElement("soap", "Body", envelopeNs);
            try
            {
                if (context.Request.HttpMethod != "POST")
                    throw new InvalidOperationException("Only SOAP POST requests are served at " + virtualPath);
                XmlDocument request = new XmlDocument();
                request.Load(context.Request.InputStream);
                // Body is found by local name among the envelope's direct children, so it matches
                // under either SOAP namespace.
                XmlElement call = request.DocumentElement == null ? null :
                    request.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "Body");
                // The first element inside Body is the operation call; its local name selects the
                // operation.
                call = call == null ? null : call.ChildNodes.OfType<XmlElement>().FirstOrDefault();
                if (call == null)
                    throw new InvalidOperationException("No SOAP body");
                dispatcher.Invoke(call, writer);
                response.StatusCode = 200;
            }
            catch (Exception ex)
            {
                // Reflection wraps the service's exceptions in TargetInvocationException;
                // unwrapping reports the service's own message.
                Exception cause = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                log.Error("Setup service " + virtualPath + ": " + cause.Message);
                WriteFault(writer, soap12, cause.Message);
                response.StatusCode = 500;
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
            try
            {
                // The reply's content type follows the SOAP version of the request.
                response.ContentType = (soap12 ? "application/soap+xml" : "text/xml") + "; charset=utf-8";
                response.ContentLength64 = body.Length;
                body.WriteTo(response.OutputStream);
                response.Close();
            }
            catch (Exception ex)
            {
                // A failed send is only logged, since the request has already been handled.
                log.Warn("Setup service " + virtualPath + ": reply not sent: " + ex.Message);
            }
        }

        private static void WriteFault(XmlWriter writer, bool soap12, string message)
        {
            if (soap12)
            {
                // SOAP 1.2 faults use Code/Value and Reason/Text; SOAP 1.1 uses unqualified
                // faultcode and faultstring elements.
                writer.WriteStartElement("soap", "Fault", Soap12Namespace);
                writer.WriteStartElement("soap", "Code", Soap12Namespace);
                writer.WriteElementString("soap", "Value", Soap12Namespace, "soap:Receiver");
                writer.WriteEndElement();
                writer.WriteStartElement("soap", "Reason", Soap12Namespace);
                writer.WriteStartElement("soap", "Text", Soap12Namespace);
                writer.WriteAttributeString("xml", "lang", null, "en");
                writer.WriteString(message);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            else
            {
                writer.WriteStartElement("soap", "Fault", Soap11Namespace);
                writer.WriteElementString("faultcode", "soap:Server");
                writer.WriteElementString("faultstring", message);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads the document/literal calls described by a SOAP client class (its methods carrying
        /// SoapDocumentMethodAttribute) and answers them from the method of the same name of target.
        /// </summary>
        private class SoapDispatcher
        {
            private class Operation
            {
                /// <summary>
                /// Described is the proxy method that supplies parameters and XML attributes;
                /// Target is the service method of the same name and is null when the service has
                /// none.
                /// </summary>
                public MethodInfo Described;
                public MethodInfo Target;
                public XmlSerializer Input;
                public XmlSerializer Output;
            }

            private readonly object target;
            private readonly Dictionary<string, Operation> operations = new Dictionary<string, Operation>();

            public SoapDispatcher(Type clientType, object target)
            {
                this.target = target;
                XmlReflectionImporter importer = new XmlReflectionImporter();
                List<XmlMapping> mappings = new List<XmlMapping>();
                List<Operation> found = new List<Operation>();
                // Only public instance methods carrying SoapDocumentMethodAttribute become
                // operations.
                foreach (MethodInfo method in clientType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    SoapDocumentMethodAttribute soap = (SoapDocumentMethodAttribute)Attribute.GetCustomAttribute(method, typeof(SoapDocumentMethodAttribute));
                    if (soap == null) continue;
                    ParameterInfo[] parameters = method.GetParameters();
                    // Input members are the non-out parameters in declaration order, so ref
                    // parameters are read here and also written back in the output.
                    XmlReflectionMember[] input = parameters.Where(p => !p.IsOut)
                        .Select(p => Member(p.Name, p.ParameterType, p)).ToArray();
                    List<XmlReflectionMember> output = new List<XmlReflectionMember>();
                    // The return value is serialized as an element named after the method plus
                    // "Result".
                    if (method.ReturnType != typeof(void))
                        output.Add(Member(method.Name + "Result", method.ReturnType, method.ReturnTypeCustomAttributes));
                    output.AddRange(parameters.Where(p => p.IsOut || p.ParameterType.IsByRef).Select(p => Member(p.Name, p.ParameterType, p)));
                    // Without an explicit element name the request is named after the method and
                    // the response after the method plus "Response"; true means the members sit
                    // inside that wrapper element.
                    mappings.Add(importer.ImportMembersMapping(string.IsNullOrEmpty(soap.RequestElementName) ? method.Name : soap.RequestElementName, soap.RequestNamespace, input, true));
                    mappings.Add(importer.ImportMembersMapping(string.IsNullOrEmpty(soap.ResponseElementName) ? method.Name + "Response" : soap.ResponseElementName, soap.ResponseNamespace, output.ToArray(), true));
                    found.Add(new Operation { Described = method, Target = target.GetType().GetMethod(method.Name) });
                }
                // Each operation added exactly two mappings, so mappings[2 * i] is the request and
                // mappings[2 * i + 1] the response of found[i].
                for (int i = 0; i < found.Count; i++)
                {
                    found[i].Input = XmlSerializer.FromMappings(new[] { mappings[2 * i] })[0];
                    found[i].Output = XmlSerializer.FromMappings(new[] { mappings[2 * i + 1] })[0];
                    // Operations are keyed by the proxy method name, which Invoke compares with
                    // the local name of the body element.
                    operations[found[i].Described.Name] = found[i];
                }
            }

            /// <summary>
            /// By-reference types are unwrapped to their element type, and the parameter's own XML
            /// attributes are carried over.
            /// </summary>
            private static XmlReflectionMember Member(string name, Type type, ICustomAttributeProvider attributes)
            {
                return new XmlReflectionMember
                {
                    MemberName = name,
                    MemberType = type.IsByRef ? type.GetElementType() : type,
                    XmlAttributes = new XmlAttributes(attributes)
                };
            }

            public void Invoke(XmlElement call, XmlWriter reply)
            {
                Operation op;
                if (!operations.TryGetValue(call.LocalName, out op) || op.Target == null)
                    throw new InvalidOperationException("Unknown operation " + call.LocalName);
                // The members mapping deserializes to an object array in the order of the input
                // members.
                object[] input = (object[])op.Input.Deserialize(new XmlNodeReader(call));
                ParameterInfo[] parameters = op.Described.GetParameters();
                object[] args = new object[parameters.Length];
                // i walks all parameters while j walks the read values; e.g. (a, out b, c) with
                // input [x, y] gives args [x, null, y], and absent values stay null.
                for (int i = 0, j = 0; i < parameters.Length; i++)
                    if (!parameters[i].IsOut)
                        args[i] = j < input.Length ? input[j++] : null;
                // Invoke writes out and ref results back into args, which the output list reads
                // below.
                object result = op.Target.Invoke(target, args);
                List<object> output = new List<object>();
                // The output order, return value first and then out and ref parameters, matches
                // the response mapping built in the constructor.
                if (op.Described.ReturnType != typeof(void))
                    output.Add(result);
                for (int i = 0; i < parameters.Length; i++)
                    if (parameters[i].IsOut || parameters[i].ParameterType.IsByRef)
                        output.Add(args[i]);
                op.Output.Serialize(reply, output.ToArray());
            }
        }
    }
}
