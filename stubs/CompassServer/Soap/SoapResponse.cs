// Stand-in for the backend server's SOAP layer (the backend is not in this repository): writes the
// answer envelope, RPC/encoded (typed with xsi:type, arrays as SOAP-ENC arrays) the way the product's
// SoapHttpClientProtocol proxies read it, or literal; and SOAP faults.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace CompassServer.Soap
{
    public sealed class SoapResponse
    {
        public static readonly XNamespace Xsd = "http://www.w3.org/2001/XMLSchema";
        public static readonly XNamespace SoapEnc = "http://schemas.xmlsoap.org/soap/encoding/";
        private static readonly XNamespace Xsi = SoapRequest.Xsi;

        private readonly XNamespace env;
        private readonly bool encoded;
        private readonly XElement content;

        private SoapResponse(bool soap12, bool encoded, XElement content)
        {
            env = soap12 ? SoapRequest.Soap12Envelope : SoapRequest.Soap11Envelope;
            this.encoded = encoded;
            this.content = content;
        }

        /// <summary>An RPC/encoded answer: the element {call namespace}{call}Response holding the parts.</summary>
        public static SoapResponse Rpc(SoapRequest request, params XElement[] parts)
        {
            XElement wrapper = new XElement(request.Operation.Name.Namespace + (request.Name + "Response"), parts);
            return new SoapResponse(request.IsSoap12, true, wrapper);
        }

        /// <summary>A literal answer: the given element is the body's content.</summary>
        public static SoapResponse Literal(SoapRequest request, XElement content)
        {
            return new SoapResponse(request.IsSoap12, false, content);
        }

        public static XElement String(string name, string value)
        {
            return value == null
                ? new XElement(name, new XAttribute(Xsi + "nil", "true"))
                : new XElement(name, TypeAttr(Xsd + "string"), value);
        }

        public static XElement Int(string name, int value) => new XElement(name, TypeAttr(Xsd + "int"), XmlConvert.ToString(value));

        public static XElement Float(string name, float value) => new XElement(name, TypeAttr(Xsd + "float"), XmlConvert.ToString(value));

        public static XElement Double(string name, double value) => new XElement(name, TypeAttr(Xsd + "double"), XmlConvert.ToString(value));

        /// <summary>An enum member by its wire name, e.g. Enum("err", tns + "errEnum", "CEC-ALL-OK").</summary>
        public static XElement Enum(string name, XName type, string value) => new XElement(name, TypeAttr(type), value);

        public static XElement Struct(string name, XName type, params XElement[] fields) => new XElement(name, TypeAttr(type), fields);

        public static XElement Bool(string name, bool value) => new XElement(name, TypeAttr(Xsd + "boolean"), value ? "true" : "false");

        /// <summary>A nil struct or array member.</summary>
        public static XElement Nil(string name) => new XElement(name, new XAttribute(Xsi + "nil", "true"));

        /// <summary>A SOAP-ENC array of the given item type; the items are renamed "Item".</summary>
        public static XElement Array(string name, XName itemType, IEnumerable<XElement> items) => ArrayOf(name, itemType.ToString(), items);

        /// <summary>An array of arrays, e.g. float[][]: the items are arrays of itemType.</summary>
        public static XElement JaggedArray(string name, XName itemType, IEnumerable<XElement> items) => ArrayOf(name, itemType + "[]", items);

        public static XElement Floats(string name, IEnumerable<float> values) =>
            Array(name, Xsd + "float", values.Select(v => Float("Item", v)));

        public static XElement Doubles(string name, IEnumerable<double> values) =>
            Array(name, Xsd + "double", values.Select(v => Double("Item", v)));

        public static XElement Strings(string name, IEnumerable<string> values) =>
            Array(name, Xsd + "string", values.Select(v => String("Item", v)));

        private static XElement ArrayOf(string name, string itemType, IEnumerable<XElement> items)
        {
            List<XElement> list = items.ToList();
            foreach (XElement item in list)
                item.Name = "Item";
            return new XElement(name,
                TypeAttr(SoapEnc + "Array"),
                new XAttribute(SoapEnc + "arrayType", itemType + "[" + list.Count + "]"),
                list);
        }

        private static XAttribute TypeAttr(XName type) => new XAttribute(Xsi + "type", type.ToString());

        /// <summary>The literal answer's element, to be filled by the caller.</summary>
        public XElement Content => content;

        public void Write(Stream output)
        {
            XElement body = new XElement(env + "Body", content);
            XElement envelope = new XElement(env + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", env.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "xsi", Xsi.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "xsd", Xsd.NamespaceName),
                body);
            if (encoded)
            {
                envelope.Add(new XAttribute(XNamespace.Xmlns + "soapenc", SoapEnc.NamespaceName));
                body.Add(new XAttribute(env + "encodingStyle", SoapEnc.NamespaceName));
            }
            QualifyTypeNames(envelope);
            Save(envelope, output);
        }

        /// <summary>The fault answer (sent with HTTP 500).</summary>
        public static void WriteFault(bool soap12, string message, Stream output)
        {
            XNamespace env = soap12 ? SoapRequest.Soap12Envelope : SoapRequest.Soap11Envelope;
            XElement fault = soap12
                ? new XElement(env + "Fault",
                    new XElement(env + "Code", new XElement(env + "Value", "soap:Receiver")),
                    new XElement(env + "Reason", new XElement(env + "Text", new XAttribute(XNamespace.Xml + "lang", "en"), message)))
                : new XElement(env + "Fault",
                    new XElement("faultcode", "soap:Server"),
                    new XElement("faultstring", message));
            Save(new XElement(env + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", env.NamespaceName),
                new XElement(env + "Body", fault)), output);
        }

        /// <summary>Turns the "{namespace}name" type values into prefix:name, declaring the prefixes on the envelope.</summary>
        private static void QualifyTypeNames(XElement envelope)
        {
            var prefixes = new Dictionary<string, string>
            {
                { Xsd.NamespaceName, "xsd" },
                { SoapEnc.NamespaceName, "soapenc" },
            };
            foreach (XAttribute a in envelope.Descendants().Attributes().ToList())
            {
                if ((a.Name != Xsi + "type" && a.Name != SoapEnc + "arrayType") || !a.Value.StartsWith("{"))
                    continue;
                int close = a.Value.IndexOf('}');
                string ns = a.Value.Substring(1, close - 1);
                if (!prefixes.TryGetValue(ns, out string prefix))
                {
                    prefix = prefixes.Count == 2 ? "tns" : "t" + (prefixes.Count - 1);
                    prefixes.Add(ns, prefix);
                    envelope.Add(new XAttribute(XNamespace.Xmlns + prefix, ns));
                }
                a.Value = prefix + ":" + a.Value.Substring(close + 1);
            }
        }

        private static void Save(XElement envelope, Stream output)
        {
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false) };
            using (XmlWriter w = XmlWriter.Create(output, settings))
                new XDocument(new XDeclaration("1.0", "utf-8", null), envelope).Save(w);
        }
    }
}
