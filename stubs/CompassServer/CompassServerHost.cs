// Stand-in for the product's backend server (not in this repository), on 127.0.0.1 only: plain HTTP
// pages (the CMM setup files under /Xplorer/config/cmm/, /Xplorer/config/mstates, /Xplorer/version.php)
// and the SOAP services, each reached by the last segment of the POSTed path without ".asmx"
// (e.g. http://127.0.0.1:8090/cgi-bin/compass_ie/3.6/cmmServer): cmmServer, aboutServer, plotServer,
// logViewServer, userServer, classicServer, startStopServer and Setup (also /Compass-6000-Setup/Setup.asmx).
// Tests can run it in-process: new CompassServerHost(0, dataDir).Start() picks a free port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CompassServer.Data;
using CompassServer.Services;
using CompassServer.Soap;

namespace CompassServer
{
    public sealed class CompassServerHost : IDisposable
    {
        public const string SetupPath = "/Xplorer/config/cmm/";

        /// <summary>Where the host reports what it does; the console by default.</summary>
        public static Action<string> Log = message => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {message}");

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, SoapService> services = new Dictionary<string, SoapService>(StringComparer.Ordinal);
        private readonly List<KeyValuePair<string, Action<HttpListenerContext, string>>> pages =
            new List<KeyValuePair<string, Action<HttpListenerContext, string>>>();
        private Thread acceptThread;

        public CompassServerHost(int port, string dataDir)
        {
            Port = port == 0 ? FreePort() : port;
            DataDir = Path.GetFullPath(dataDir);
            Setups = new SetupStore(DataDir);
            Received = new ReceivedStore(DataDir);
            Cmm = new CmmService(Setups, Received);
            About = new AboutService();
            Saved = new SavedSetups(DataDir);
            Backend = new Backend(new Plant(Setups, Saved), Received, new LogBook(DataDir, Received), Saved, Cmm);
            RemoteAdmin = new RemoteAdminService();
            AddService(Cmm);
            AddService(About);
            AddService(new PlotService(Backend));
            AddService(new LogViewService(Backend));
            AddService(new UserService(Backend, new UserStore(DataDir)));
            AddService(new ClassicService(Backend));
            AddService(RemoteAdmin);
            // The setup service: ".../cgi-bin/compass_ie/<subdir>/Setup" remote, "/Compass-6000-Setup/Setup.asmx" local.
            AddService(new SetupService("Setup", Backend, Setups));
            AddPage(SetupPath, SetupFile);
            AddPage(Pages.MachineStatesPath, (context, rest) => Pages.MachineStates(context, Backend));
            AddPage(Pages.VersionPath, (context, rest) => Pages.Version(context, About, Backend));
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            // Also answers URLs naming "localhost" (the proxies' defaults, the local setup service); Mono
            // still binds 127.0.0.1 only.
            listener.Prefixes.Add($"http://localhost:{Port}/");
        }

        public int Port { get; }

        public string DataDir { get; }

        /// <summary>Host and port as the CMM's ServerName / the Compass output's Server take them.</summary>
        public string ServerName => $"127.0.0.1:{Port}";

        public SetupStore Setups { get; }

        public ReceivedStore Received { get; }

        public CmmService Cmm { get; }

        public AboutService About { get; }

        /// <summary>What the setup service saved.</summary>
        public SavedSetups Saved { get; }

        /// <summary>The data the client-facing services answer from.</summary>
        public Backend Backend { get; }

        public RemoteAdminService RemoteAdmin { get; }

        public void AddService(SoapService service) => services[service.Name] = service;

        /// <summary>Serves GET/HEAD/PUT requests whose path starts with the prefix; the handler gets the rest of the path.</summary>
        public void AddPage(string pathPrefix, Action<HttpListenerContext, string> handler)
        {
            pages.Add(new KeyValuePair<string, Action<HttpListenerContext, string>>(pathPrefix, handler));
        }

        public void Start()
        {
            listener.Start();
            acceptThread = new Thread(Accept) { IsBackground = true, Name = "CompassServer" };
            acceptThread.Start();
            Log($"Compass server stand-in on http://{ServerName}/ (data {DataDir})");
        }

        public void Dispose()
        {
            if (listener.IsListening)
                listener.Stop();
            listener.Close();
        }

        private void Accept()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                if (context.Request.HttpMethod == "POST" && !pages.Any(p => path.StartsWith(p.Key, StringComparison.Ordinal)))
                {
                    string service = path.Substring(path.LastIndexOf('/') + 1);
                    Soap(context, service.EndsWith(".asmx", StringComparison.OrdinalIgnoreCase) ? service.Substring(0, service.Length - 5) : service);
                    return;
                }
                foreach (var page in pages)
                {
                    if (path.StartsWith(page.Key, StringComparison.Ordinal))
                    {
                        page.Value(context, path.Substring(page.Key.Length));
                        return;
                    }
                }
                SendText(response, 404, "Not found: " + path);
            }
            catch (Exception ex)
            {
                Log($"{context.Request.HttpMethod} {context.Request.Url}: {ex}");
                try { SendText(response, 500, ex.Message); } catch (Exception) { }
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        private void Soap(HttpListenerContext context, string serviceName)
        {
            HttpListenerRequest request = context.Request;
            bool soap12 = (request.ContentType ?? "").StartsWith("application/soap+xml", StringComparison.OrdinalIgnoreCase);
            var body = new MemoryStream();
            try
            {
                if (!services.TryGetValue(serviceName, out SoapService service))
                    throw new SoapException($"No SOAP service '{serviceName}' here.");
                SoapRequest soap = SoapRequest.Parse(serviceName, request.Headers["SOAPAction"] ?? ActionOf(request.ContentType), request.InputStream);
                soap12 = soap.IsSoap12;
                soap.Host = request.UserHostName;
                service.Invoke(soap).Write(body);
                context.Response.StatusCode = 200;
            }
            catch (Exception ex)
            {
                Log($"SOAP fault for {serviceName}: {(ex is SoapException ? ex.Message : ex.ToString())}");
                body.SetLength(0);
                SoapResponse.WriteFault(soap12, ex.Message, body);
                context.Response.StatusCode = 500;
            }
            context.Response.ContentType = (soap12 ? "application/soap+xml" : "text/xml") + "; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            body.WriteTo(context.Response.OutputStream);
        }

        /// <summary>GET/HEAD serve {db}/{cmm}.cmm (404 when missing), GET of the folders their index; PUT publishes a new setup.</summary>
        private void SetupFile(HttpListenerContext context, string rest)
        {
            string listing = context.Request.HttpMethod == "GET" ? Setups.Listing(rest) : null;
            if (listing != null)
            {
                // The web server's folder index, from which the control panel picks plant and CMM.
                byte[] page = Encoding.UTF8.GetBytes(listing);
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.ContentLength64 = page.Length;
                context.Response.OutputStream.Write(page, 0, page.Length);
                return;
            }
            string[] parts = rest.Split('/');
            if (parts.Length != 2 || !parts[1].EndsWith(".cmm", StringComparison.Ordinal))
            {
                SendText(context.Response, 404, "Not found: " + rest);
                return;
            }
            string db = parts[0], cmm = parts[1].Substring(0, parts[1].Length - 4);
            switch (context.Request.HttpMethod)
            {
                case "GET":
                case "HEAD":
                    byte[] content = Setups.Read(db, cmm);
                    if (content == null)
                    {
                        Log($"Setup {db}/{cmm} asked for, not here");
                        SendText(context.Response, 404, $"No setup {db}/{cmm}");
                        return;
                    }
                    context.Response.ContentType = "text/xml";
                    context.Response.ContentLength64 = content.Length;
                    if (context.Request.HttpMethod == "GET")
                        context.Response.OutputStream.Write(content, 0, content.Length);
                    return;
                case "PUT":
                    var upload = new MemoryStream();
                    context.Request.InputStream.CopyTo(upload);
                    int version;
                    try
                    {
                        version = Setups.Publish(db, cmm, upload.ToArray());
                    }
                    catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is System.Xml.XmlException)
                    {
                        SendText(context.Response, 400, ex.Message);
                        return;
                    }
                    Log($"Setup {db}/{cmm} published, version {version}");
                    SendText(context.Response, 200, $"Setup {db}/{cmm} version {version}");
                    return;
                default:
                    SendText(context.Response, 405, "Method not allowed");
                    return;
            }
        }

        private static string ActionOf(string contentType)
        {
            foreach (string parameter in (contentType ?? "").Split(';').Select(p => p.Trim()))
            {
                if (parameter.StartsWith("action=", StringComparison.OrdinalIgnoreCase))
                    return parameter.Substring(7);
            }
            return null;
        }

        private static void SendText(HttpListenerResponse response, int status, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text + "\n");
            response.StatusCode = status;
            response.ContentType = "text/plain; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
