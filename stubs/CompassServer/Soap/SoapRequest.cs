// Stand-in for the backend server's SOAP layer (the backend is not in this repository): reads the
// envelope a SOAP client sends (SOAP 1.1 or 1.2, RPC/encoded with multi-ref "href" parts, or literal).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace CompassServer.Soap
{
    public sealed class SoapRequest
    {
        public const string Soap11Envelope = "http://schemas.xmlsoap.org/soap/envelope/";
        public const string Soap12Envelope = "http://www.w3.org/2003/05/soap-envelope";
        public static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        private readonly Dictionary<string, XElement> multiRefs = new Dictionary<string, XElement>();

        private SoapRequest(string service, string action, XElement body)
        {
            Service = service;
            Action = action;
            IsSoap12 = body.Name.Namespace == Soap12Envelope;
            foreach (XElement e in body.Descendants())
            {
                string id = (string)e.Attribute("id");
                if (id != null)
                    multiRefs[id] = e;
            }
            // The first body element that is not a multi-ref target is the call itself.
            Operation = body.Elements().FirstOrDefault(e => e.Attribute("id") == null)
                        ?? throw new SoapException("The SOAP body holds no operation.");
        }

        /// <summary>Last segment of the request path, e.g. "cmmServer".</summary>
        public string Service { get; }

        /// <summary>SOAPAction header (1.1) or action parameter (1.2); may be empty.</summary>
        public string Action { get; }

        public bool IsSoap12 { get; }

        /// <summary>The server name the client asked by: the Host of its URL (host, and port unless the default), as its tree's keys begin.</summary>
        public string Host { get; set; }

        /// <summary>The call element, e.g. {http://norsavex.com/compass}scalarimport.</summary>
        public XElement Operation { get; }

        public string Name => Operation.Name.LocalName;

        public static SoapRequest Parse(string service, string action, Stream content)
        {
            XDocument doc;
            try
            {
                doc = XDocument.Load(content);
            }
            catch (XmlException ex)
            {
                throw new SoapException("The request is no XML: " + ex.Message);
            }
            XElement env = doc.Root;
            if (env == null || env.Name.LocalName != "Envelope" ||
                (env.Name.NamespaceName != Soap11Envelope && env.Name.NamespaceName != Soap12Envelope))
                throw new SoapException("The request is no SOAP envelope.");
            XElement body = env.Element(env.Name.Namespace + "Body") ?? throw new SoapException("The envelope has no Body.");
            return new SoapRequest(service, (action ?? string.Empty).Trim('"'), body);
        }

        /// <summary>Follows an href="#id" reference to the element it names.</summary>
        public XElement Resolve(XElement e)
        {
            while (e != null)
            {
                string href = (string)e.Attribute("href");
                if (href == null || !href.StartsWith("#"))
                    return e;
                if (!multiRefs.TryGetValue(href.Substring(1), out XElement target))
                    throw new SoapException("Unresolved reference " + href);
                e = target;
            }
            return null;
        }

        /// <summary>A part of the call (by local name), resolved; null when absent or nil.</summary>
        public XElement Part(string name) => Child(Operation, name);

        /// <summary>A child of a struct (by local name), resolved; null when absent or nil.</summary>
        public XElement Child(XElement parent, string name)
        {
            if (parent == null)
                return null;
            XElement e = Resolve(parent.Elements().FirstOrDefault(c => c.Name.LocalName == name));
            return e == null || IsNil(e) ? null : e;
        }

        public string Text(XElement parent, string name) => Child(parent, name)?.Value;

        public int Int(XElement parent, string name, int missing = 0)
        {
            string s = Text(parent, name);
            return s == null ? missing : XmlConvert.ToInt32(s.Trim());
        }

        public float Float(XElement parent, string name)
        {
            string s = Text(parent, name);
            return s == null ? 0f : XmlConvert.ToSingle(s.Trim());
        }

        public double Double(XElement parent, string name)
        {
            string s = Text(parent, name);
            return s == null ? 0d : XmlConvert.ToDouble(s.Trim());
        }

        public bool Bool(XElement parent, string name)
        {
            string s = Text(parent, name);
            return s != null && XmlConvert.ToBoolean(s.Trim());
        }

        /// <summary>A string[] part as its members (nil members are null).</summary>
        public string[] Strings(XElement array)
        {
            return Items(array).Select(e => IsNil(e) ? null : e.Value).ToArray();
        }

        /// <summary>The members of an encoded array (or the children of a literal list), resolved.</summary>
        public IList<XElement> Items(XElement array)
        {
            if (array == null)
                return new XElement[0];
            return array.Elements().Select(Resolve).ToList();
        }

        /// <summary>A float[] part as its members (nil members are 0).</summary>
        public float[] Floats(XElement array)
        {
            return Items(array).Select(e => IsNil(e) ? 0f : XmlConvert.ToSingle(e.Value.Trim())).ToArray();
        }

        private static bool IsNil(XElement e)
        {
            string nil = (string)e.Attribute(Xsi + "nil") ?? (string)e.Attribute(Xsi + "null");
            return nil == "true" || nil == "1";
        }
    }

    /// <summary>A request the service can't take; answered with a SOAP fault.</summary>
    public class SoapException : Exception
    {
        public SoapException(string message) : base(message) { }
    }
}
