/*
 * Tests that each generated SOAP proxy builds the right request and parses a hand-written reply.
 * RoundTrip opens a one-shot HttpListener on a free loopback port, points the proxy there, and
 * records the SOAP action and the request's body element. It answers with an envelope built for
 * the proxy's SOAP version, then returns the proxy's result for the test to check. The replies
 * cover RPC/encoded multi-reference data and literal derived types.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web.Services.Protocols;
using System.Xml;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.WebServiceDef.ClassicViewServer;
using NorsaVex.Compass.WebServiceDef.UserService;
using Xunit;

namespace NorsaVex.Compass.WebServiceDef.Tests
{
    /// <summary>
    /// Each service's proxy sends one call to a loopback responder, which checks the SOAP action and
    /// the request element and answers; the test reads the answer back through the proxy.
    /// </summary>
    public class ProxyRoundTripTests
    {
        /// <summary>
        /// The SOAP encoding namespace, used for the enc prefix in replies and as encodingStyle on
        /// SOAP 1.1 bodies.
        /// </summary>
        private const string Enc = "http://schemas.xmlsoap.org/soap/encoding/";

        /// <summary>Runs call against a one-shot listener; returns the call's result.</summary>
        private static T RoundTrip<T>(SoapHttpClientProtocol proxy, string ns, string op, string action, string replyBody, Func<T> call)
        {
            // The proxy's SOAP version picks the envelope namespace, the content type and where
            // the action is read from.
            bool soap12 = proxy.SoapVersion == SoapProtocolVersion.Soap12;
            // Port 0 lets the OS choose a free port, which is released for HttpListener to bind.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/svc/");
            listener.Start();
            string gotAction = null, gotElement = null;
            // The responder serves exactly one request on a background task while the proxy call
            // blocks this thread.
            var serve = Task.Run(() =>
            {
                var ctx = listener.GetContext();
                // SOAP 1.2 carries the action as a parameter of Content-Type, SOAP 1.1 in the
                // quoted SOAPAction header, so the later Contains check works for both.
                gotAction = soap12 ? ctx.Request.ContentType : ctx.Request.Headers["SOAPAction"];
                var doc = new XmlDocument();
                doc.Load(ctx.Request.InputStream);
                // The Body is the envelope's last child, after any Header, and its first child is
                // the operation element, recorded as {namespace}name.
                var body = doc.DocumentElement.LastChild;
                gotElement = "{" + body.FirstChild.NamespaceURI + "}" + body.FirstChild.LocalName;
                string env = soap12 ? "http://www.w3.org/2003/05/soap-envelope" : "http://schemas.xmlsoap.org/soap/envelope/";
                byte[] reply = Encoding.UTF8.GetBytes(
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"" + env + "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:enc=\"" + Enc + "\" xmlns:tns=\"" + ns + "\">" +
                    "<s:Body" + (soap12 ? "" : " s:encodingStyle=\"" + Enc + "\"") + ">" + replyBody + "</s:Body></s:Envelope>");
                ctx.Response.ContentType = (soap12 ? "application/soap+xml" : "text/xml") + "; charset=utf-8";
                ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                ctx.Response.Close();
            });
            try
            {
                // The URL is set only after the listener is started, and ends with op under the
                // registered prefix.
                proxy.Url = "http://127.0.0.1:" + port + "/svc/" + op;
                T result = call();
                // Waits up to five seconds for the responder so its recorded values are set before
                // they are asserted.
                serve.Wait(5000);
                Assert.Contains(action, gotAction);
                Assert.Equal("{" + ns + "}" + op, gotElement);
                return result;
            }
            finally
            {
                // The listener is closed even when the call or an assertion fails, freeing the
                // port.
                listener.Close();
            }
        }

        [Fact]
        public void UserServerKeepAlive()
        {
            var proxy = new UserServer();
            UMDMessages status = UMDMessages.UMDOK;
            // The reply's UMD-msg text must map to the UMDMAXCLIENTS enum member, and token-handle
            // becomes the return value.
            int result = RoundTrip(proxy, "http://norsavex.com/user", "KeepAlive", "http://norsavex.com/user/IUserService/KeepAlive",
                "<tns:KeepAliveResponse><token-handle xsi:type=\"xsd:int\">1</token-handle><UMD-msg xsi:type=\"tns:UMD-Messages\">UMD-MAX-CLIENTS</UMD-msg></tns:KeepAliveResponse>",
                () => proxy.KeepAlive("client", 3, out status));
            Assert.Equal(1, result);
            Assert.Equal(UMDMessages.UMDMAXCLIENTS, status);
        }

        [Fact]
        public void ClassicGetView()
        {
            var proxy = new classic();
            TrafficPosition[] positions = null;
            // The reply uses encoded multi-references: drawing and trafficList point by href to
            // separate elements, and the array's one item points to the position element.
            VectorDrawing drawing = RoundTrip(proxy, "http://norsavex.com/classic", "GetView", "http://norsavex.com/classic/IClassic/GetView",
                "<tns:GetViewResponse><drawing href=\"#d\"/><trafficList href=\"#l\"/></tns:GetViewResponse>" +
                "<tns:VectorDrawing id=\"d\" xsi:type=\"tns:VectorDrawing\"><width xsi:type=\"xsd:int\">640</width><height xsi:type=\"xsd:int\">480</height></tns:VectorDrawing>" +
                "<enc:Array id=\"l\" enc:arrayType=\"tns:TrafficPosition[1]\"><Item href=\"#p\"/></enc:Array>" +
                "<tns:TrafficPosition id=\"p\" xsi:type=\"tns:TrafficPosition\"><key xsi:type=\"xsd:string\">S/db/7</key><XPosition xsi:type=\"xsd:int\">50</XPosition><YPosition xsi:type=\"xsd:int\">12</YPosition></tns:TrafficPosition>",
                () => proxy.GetView("S/db/3", out positions));
            Assert.Equal(640, drawing.width);
            Assert.Equal("S/db/7", positions[0].key);
            Assert.Equal(12, positions[0].YPosition);
        }

        [Fact]
        public void SetupServerGetDatabaseList()
        {
            var proxy = new SetupServer();
            ServerSetupNode[] nodes = null;
            // The literal reply marks the node with xsi:type PlantServerSetupNode, so the proxy
            // must build that derived type, and the feedback's ErrorCode -2 must survive.
            ServerFeedBack[] feedback = RoundTrip(proxy, "http://norsavex.com/setup", "GetDatabaseListFromServer", "http://norsavex.com/setup/ISetupServer/GetDatabaseListFromServer",
                "<GetDatabaseListFromServerResponse xmlns=\"http://norsavex.com/setup\"><GetDatabaseListFromServerResult><ServerFeedBack><ErrorCode>-2</ErrorCode><ErrorText>licence</ErrorText></ServerFeedBack></GetDatabaseListFromServerResult>" +
                "<elements><ServerSetupNode xsi:type=\"PlantServerSetupNode\"><NodeKey>S/plant1</NodeKey><NodeName>Plant 1</NodeName><NodeType>Plant</NodeType><SetupGuid>0f8fad5b-d9cb-469f-a165-70867728950e</SetupGuid></ServerSetupNode></elements></GetDatabaseListFromServerResponse>",
                () => proxy.GetDatabaseListFromServer(out nodes));
            Assert.Equal(-2, feedback[0].ErrorCode);
            var plant = Assert.IsType<PlantServerSetupNode>(nodes[0]);
            Assert.Equal("S/plant1", plant.NodeKey);
            Assert.Equal(SetupNodeType.Plant, plant.NodeType);
            Assert.Equal(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), plant.SetupGuid);
        }
    }
}
