// Stand-in for the OPC XML-DA 1.0 server of a measuring device (SOAP 1.1 over HTTP at /OPC/DA).
// It answers GetStatus, Read, Write, Browse, Subscribe, SubscriptionPolledRefresh and
// SubscriptionCancel on 127.0.0.1 only. It holds the items of an optional list loaded at its start
// (LoadItems: one "item name=value" a line, a number as a double, anything else as a string) and
// every value written to it; Reads return those. The device's system tags (setup version, logbook
// count, date and time with their units, NTP tally codes) get their device meaning (a written date
// or time sets the device clock); every other item name is a data tag whose value is a sine of
// the time since start (period 10 s). Browse lists the held items and each device's system tags.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace NorsaVex.Stubs.OpcXmlDaServer
{
    public class OpcXmlDaServer : IDisposable
    {
        const string Ns = "http://opcfoundation.org/webservices/XMLDA/1.0/";
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        const string XsiNs = "http://www.w3.org/2001/XMLSchema-instance";
        const string XsdNs = "http://www.w3.org/2001/XMLSchema";

        class Item
        {
            public string Name, Path, ClientHandle;
        }

        class Subscription
        {
            public List<Item> Items = new List<Item>();
            public Dictionary<Item, object> LastSent = new Dictionary<Item, object>();
        }

        static readonly string[] SystemTags = { "DEVICE INFO/Setup version", "LOGBOOK/Number entries", "DATE & TIME/Set date", "DATE & TIME/Set time" };

        readonly Dictionary<string, Subscription> m_Subscriptions = new Dictionary<string, Subscription>();
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        readonly DateTime m_StartTime = DateTime.Now;
        TimeSpan m_ClockOffset;
        HttpListener m_Listener;
        int m_NextHandle;

        public OpcXmlDaServer(int port)
        {
            Port = port;
        }

        public int Port { get; private set; }
        public string Url { get { return string.Format("http://127.0.0.1:{0}/OPC/DA", Port); } }

        /// <summary>Value of the "/DEVICE INFO/Setup version" tag.</summary>
        public int SetupVersion { get; set; } = 1;
        /// <summary>Value of the "/LOGBOOK/Number entries" tag.</summary>
        public int LogbookEntries { get; set; }
        /// <summary>Value of the "/TIME_MONITOR_n/Tallycode" tags (1 = in sync).</summary>
        public int NtpTallyCode { get; set; } = 1;
        /// <summary>Number of subscriptions not cancelled.</summary>
        public int SubscriptionCount { get { lock (m_Subscriptions) return m_Subscriptions.Count; } }

        /// <summary>Holds the items of a list file: one "item name=value" a line.</summary>
        public void LoadItems(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                int i = line.IndexOf('=');
                if (i <= 0) continue;
                string text = line.Substring(i + 1).Trim();
                double number;
                object value = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : text;
                lock (m_Values) m_Values[line.Substring(0, i).Trim()] = value;
            }
        }

        public void Start()
        {
            m_Listener = new HttpListener();
            m_Listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", Port));
            m_Listener.Start();
            Thread t = new Thread(Listen);
            t.IsBackground = true;
            t.Start(m_Listener);
        }

        public void Stop()
        {
            HttpListener l = m_Listener;
            m_Listener = null;
            if (l != null)
                l.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        void Listen(object state)
        {
            HttpListener listener = (HttpListener)state;
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(Handle, ctx);
            }
        }

        void Handle(object state)
        {
            HttpListenerContext ctx = (HttpListenerContext)state;
            DateTime rcv = DateTime.Now;
            int status = 200;
            string reply;
            try
            {
                if (ctx.Request.HttpMethod != "POST" || ctx.Request.Url.AbsolutePath.TrimEnd('/') != "/OPC/DA")
                {
                    ctx.Response.StatusCode = 404;
                    ctx.Response.Close();
                    return;
                }
                XmlDocument doc = new XmlDocument();
                doc.Load(ctx.Request.InputStream);
                XmlElement body = FirstChild(doc.DocumentElement, "Body");
                XmlElement call = FirstChild(body, null);
                switch (call.LocalName)
                {
                    case "GetStatus": reply = GetStatus(call, rcv); break;
                    case "Read": reply = Read(call, rcv); break;
                    case "Write": reply = Write(call, rcv); break;
                    case "Browse": reply = Browse(call, rcv); break;
                    case "Subscribe": reply = Subscribe(call, rcv); break;
                    case "SubscriptionPolledRefresh": reply = PolledRefresh(call, rcv); break;
                    case "SubscriptionCancel": reply = Cancel(call); break;
                    default: throw new InvalidOperationException("Unknown operation " + call.LocalName);
                }
            }
            catch (Exception e)
            {
                status = 500;
                reply = Envelope(w =>
                {
                    w.WriteStartElement("soap", "Fault", SoapNs);
                    w.WriteElementString("faultcode", "soap:Server");
                    w.WriteElementString("faultstring", e.Message);
                    w.WriteEndElement();
                });
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception)
            {
                // The listener was stopped or the client went away.
            }
        }

        string GetStatus(XmlElement call, DateTime rcv)
        {
            return Envelope(w =>
            {
                w.WriteStartElement("GetStatusResponse", Ns);
                WriteReplyBase(w, "GetStatusResult", rcv, call.GetAttribute("ClientRequestHandle"));
                w.WriteStartElement("Status", Ns);
                w.WriteAttributeString("StartTime", XmlConvert.ToString(m_StartTime, XmlDateTimeSerializationMode.Local));
                w.WriteAttributeString("ProductVersion", "1.0");
                w.WriteElementString("StatusInfo", Ns, "running");
                w.WriteElementString("VendorInfo", Ns, "OPC XML-DA stand-in");
                w.WriteEndElement();
                w.WriteEndElement();
            });
        }

        string Read(XmlElement call, DateTime rcv)
        {
            XmlElement options = FirstChild(call, "Options");
            List<Item> items = ParseItems(FirstChild(call, "ItemList"));
            return Envelope(w =>
            {
                w.WriteStartElement("ReadResponse", Ns);
                // Every item name gets a value here, either held or computed, so a read never
                // fails per item. An OPC XML-DA server answers a name it does not know with an
                // E_UNKNOWNITEMNAME error for that item. The request's MaxAge is never read
                // either, so each read is answered as if the value were fresh.
                WriteReplyBase(w, "ReadResult", rcv, options == null ? null : options.GetAttribute("ClientRequestHandle"));
                w.WriteStartElement("RItemList", Ns);
                foreach (Item item in items)
                    WriteItemValue(w, "Items", item, ValueOf(item.Name, rcv), rcv, options);
                w.WriteEndElement();
                w.WriteEndElement();
            });
        }

        string Write(XmlElement call, DateTime rcv)
        {
            XmlElement options = FirstChild(call, "Options");
            bool returnValues = call.GetAttribute("ReturnValuesOnReply") == "true";
            XmlElement list = FirstChild(call, "ItemList");
            List<Item> items = ParseItems(list);
            int n = 0;
            foreach (XmlElement e in Children(list, "Items"))
            {
                XmlElement value = FirstChild(e, "Value");
                // A written value is held under its item name alone, so the same name under two
                // ItemPaths shares one value, while OPC XML-DA identifies an item by path and name
                // together. The Quality and Timestamp sent with the value are dropped; only the
                // value is kept.
                if (value != null)
                    Store(items[n].Name, ParseValue(value));
                n++;
            }
            return Envelope(w =>
            {
                w.WriteStartElement("WriteResponse", Ns);
                WriteReplyBase(w, "WriteResult", rcv, options == null ? null : options.GetAttribute("ClientRequestHandle"));
                w.WriteStartElement("RItemList", Ns);
                foreach (Item item in items)
                    WriteItemValue(w, "Items", item, returnValues ? ValueOf(item.Name, rcv) : null, rcv, options);
                w.WriteEndElement();
                w.WriteEndElement();
            });
        }

        /// <summary>A written date (YYMMDD) or time (HHMMSS) sets the device clock; any other value is held.</summary>
        void Store(string name, object value)
        {
            DateTime device = DateTime.UtcNow + m_ClockOffset;
            if (name.EndsWith("/DATE & TIME/Set date"))
            {
                int d = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                m_ClockOffset = new DateTime(2000 + d / 10000, d / 100 % 100, d % 100) + device.TimeOfDay - DateTime.UtcNow;
            }
            else if (name.EndsWith("/DATE & TIME/Set time"))
            {
                int t = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                m_ClockOffset = device.Date + new TimeSpan(t / 10000, t / 100 % 100, t % 100) - DateTime.UtcNow;
            }
            else
            {
                lock (m_Values) m_Values[name] = value;
            }
        }

        /// <summary>
        /// The elements one level below ItemName ("" is the root) that match ElementNameFilter ('*' and '?'),
        /// from the held items and each device's system tags. Sub-items ("item#property") are not elements.
        /// </summary>
        string Browse(XmlElement call, DateTime rcv)
        {
            string branch = call.GetAttribute("ItemName");
            string prefix = branch.Length == 0 ? "" : branch + "/";
            string filter = call.GetAttribute("BrowseFilter");
            string nameFilter = call.GetAttribute("ElementNameFilter");
            // ContinuationPoint, MaxElementsReturned and ReturnAllProperties are never read, so
            // every matching element comes back in one reply without properties. An OPC XML-DA
            // server may split a long browse and can return item properties on request.
            Regex match = new Regex("^" + Regex.Escape(nameFilter.Length == 0 ? "*" : nameFilter).Replace("\\*", ".*").Replace("\\?", ".") + "$");
            SortedSet<string> names = new SortedSet<string>(StringComparer.Ordinal);
            lock (m_Values)
            {
                foreach (string name in m_Values.Keys)
                {
                    names.Add(name);
                    foreach (string tag in SystemTags)
                        names.Add(name.Split('/')[0] + "/" + tag);
                }
            }
            SortedDictionary<string, bool> elements = new SortedDictionary<string, bool>(StringComparer.Ordinal);
            foreach (string name in names)
            {
                if (!name.StartsWith(prefix) || name.Length == prefix.Length || name.Contains("#"))
                    continue;
                string[] rest = name.Substring(prefix.Length).Split(new[] { '/' }, 2);
                bool hasChildren = rest.Length > 1 || (elements.ContainsKey(rest[0]) && elements[rest[0]]);
                elements[rest[0]] = hasChildren;
            }
            bool known = branch.Length == 0 || elements.Count > 0;
            return Envelope(w =>
            {
                w.WriteStartElement("BrowseResponse", Ns);
                WriteReplyBase(w, "BrowseResult", rcv, call.GetAttribute("ClientRequestHandle"));
                foreach (KeyValuePair<string, bool> e in elements)
                {
                    if (!match.IsMatch(e.Key) || (filter == "branch" && !e.Value) || (filter == "item" && e.Value))
                        continue;
                    w.WriteStartElement("Elements", Ns);
                    w.WriteAttributeString("Name", e.Key);
                    w.WriteAttributeString("ItemName", prefix + e.Key);
                    w.WriteAttributeString("IsItem", e.Value ? "false" : "true");
                    w.WriteAttributeString("HasChildren", e.Value ? "true" : "false");
                    w.WriteEndElement();
                }
                if (!known)
                {
                    w.WriteStartElement("Errors", Ns);
                    w.WriteAttributeString("ID", "E_UNKNOWNITEMNAME");
                    w.WriteElementString("Text", Ns, "The item name is not known: " + branch);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            });
        }

        string Subscribe(XmlElement call, DateTime rcv)
        {
            XmlElement options = FirstChild(call, "Options");
            bool returnValues = call.GetAttribute("ReturnValuesOnReply") == "true";
            // The subscription keeps only its items. RequestedSamplingRate, Deadband and
            // SubscriptionPingRate are never read, so a value counts as changed on any difference
            // at all. A subscription stays until SubscriptionCancel, where an OPC XML-DA server
            // may drop one that is not polled within its ping rate.
            Subscription sub = new Subscription();
            sub.Items = ParseItems(FirstChild(call, "ItemList"));
            string handle;
            lock (m_Subscriptions)
            {
                handle = "sub" + (++m_NextHandle).ToString(CultureInfo.InvariantCulture);
                m_Subscriptions[handle] = sub;
            }
            return Envelope(w =>
            {
                w.WriteStartElement("SubscribeResponse", Ns);
                w.WriteAttributeString("ServerSubHandle", handle);
                WriteReplyBase(w, "SubscribeResult", rcv, options == null ? null : options.GetAttribute("ClientRequestHandle"));
                w.WriteStartElement("RItemList", Ns);
                foreach (Item item in sub.Items)
                {
                    w.WriteStartElement("Items", Ns);
                    object value = null;
                    if (returnValues)
                    {
                        value = ValueOf(item.Name, rcv);
                        lock (sub) sub.LastSent[item] = value;
                    }
                    WriteItemValue(w, "ItemValue", item, value, rcv, options);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndElement();
            });
        }

        string PolledRefresh(XmlElement call, DateTime rcv)
        {
            XmlElement options = FirstChild(call, "Options");
            bool returnAll = call.GetAttribute("ReturnAllItems") == "true";
            // The reply is held back until HoldTime (capped at 5 s), as the specification asks.
            if (call.HasAttribute("HoldTime"))
            {
                DateTime hold = XmlConvert.ToDateTime(call.GetAttribute("HoldTime"), XmlDateTimeSerializationMode.Local);
                TimeSpan wait = hold - DateTime.Now;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait > TimeSpan.FromSeconds(5) ? TimeSpan.FromSeconds(5) : wait);
            }
            // WaitTime is never read, so the reply goes out as soon as the hold ends, even when no
            // item changed. An OPC XML-DA server would go on waiting up to WaitTime past HoldTime
            // for a change before it answers.
            DateTime now = DateTime.Now;
            List<string> invalid = new List<string>();
            List<KeyValuePair<string, Subscription>> found = new List<KeyValuePair<string, Subscription>>();
            foreach (XmlElement h in Children(call, "ServerSubHandles"))
            {
                Subscription sub;
                lock (m_Subscriptions) m_Subscriptions.TryGetValue(h.InnerText, out sub);
                if (sub == null)
                    invalid.Add(h.InnerText);
                else
                    found.Add(new KeyValuePair<string, Subscription>(h.InnerText, sub));
            }
            return Envelope(w =>
            {
                w.WriteStartElement("SubscriptionPolledRefreshResponse", Ns);
                WriteReplyBase(w, "SubscriptionPolledRefreshResult", rcv, options == null ? null : options.GetAttribute("ClientRequestHandle"));
                foreach (string h in invalid)
                    w.WriteElementString("InvalidServerSubHandles", Ns, h);
                foreach (KeyValuePair<string, Subscription> p in found)
                {
                    // Only items whose value differs from the last one sent are returned.
                    List<KeyValuePair<Item, object>> changed = new List<KeyValuePair<Item, object>>();
                    lock (p.Value)
                    {
                        foreach (Item item in p.Value.Items)
                        {
                            object value = ValueOf(item.Name, now);
                            object last;
                            if (returnAll || !p.Value.LastSent.TryGetValue(item, out last) || !value.Equals(last))
                            {
                                p.Value.LastSent[item] = value;
                                changed.Add(new KeyValuePair<Item, object>(item, value));
                            }
                        }
                    }
                    if (changed.Count == 0) continue;
                    w.WriteStartElement("RItemList", Ns);
                    w.WriteAttributeString("SubscriptionHandle", p.Key);
                    foreach (KeyValuePair<Item, object> c in changed)
                        WriteItemValue(w, "Items", c.Key, c.Value, now, options);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            });
        }

        string Cancel(XmlElement call)
        {
            string handle = call.GetAttribute("ServerSubHandle");
            lock (m_Subscriptions)
            {
                if (!m_Subscriptions.Remove(handle))
                    throw new InvalidOperationException("E_NOSUBSCRIPTION");
            }
            return Envelope(w =>
            {
                w.WriteStartElement("SubscriptionCancelResponse", Ns);
                if (call.HasAttribute("ClientRequestHandle"))
                    w.WriteAttributeString("ClientRequestHandle", call.GetAttribute("ClientRequestHandle"));
                w.WriteEndElement();
            });
        }

        /// <summary>
        /// The device meaning of the system tags; any other item is a data tag (sine of time).
        /// </summary>
        object ValueOf(string name, DateTime now)
        {
            lock (m_Values)
            {
                object held;
                if (m_Values.TryGetValue(name, out held)) return held;
            }
            DateTime utc = now.ToUniversalTime() + m_ClockOffset;
            if (name.EndsWith("/DEVICE INFO/Setup version")) return (double)SetupVersion;
            if (name.EndsWith("/LOGBOOK/Number entries")) return LogbookEntries;
            if (name.EndsWith("/DATE & TIME/Set date")) return (utc.Year - 2000) * 10000 + utc.Month * 100 + utc.Day;
            if (name.EndsWith("/DATE & TIME/Set time")) return utc.Hour * 10000 + utc.Minute * 100 + utc.Second;
            if (name.EndsWith("/DATE & TIME/Set date#Unit")) return "YYMMDD";
            if (name.EndsWith("/DATE & TIME/Set time#Unit")) return "HHMMSS";
            if (name.Contains("/TIME_MONITOR_") && name.EndsWith("/Tallycode")) return NtpTallyCode;
            return Math.Round(Math.Sin(2 * Math.PI * (now - m_StartTime).TotalSeconds / 10.0), 4);
        }

        static List<Item> ParseItems(XmlElement list)
        {
            List<Item> items = new List<Item>();
            if (list == null) return items;
            string listPath = list.HasAttribute("ItemPath") ? list.GetAttribute("ItemPath") : null;
            foreach (XmlElement e in Children(list, "Items"))
            {
                items.Add(new Item
                {
                    Name = e.GetAttribute("ItemName"),
                    Path = e.HasAttribute("ItemPath") ? e.GetAttribute("ItemPath") : listPath,
                    ClientHandle = e.HasAttribute("ClientItemHandle") ? e.GetAttribute("ClientItemHandle") : null
                });
            }
            return items;
        }

        void WriteReplyBase(XmlWriter w, string name, DateTime rcv, string clientRequestHandle)
        {
            w.WriteStartElement(name, Ns);
            w.WriteAttributeString("RcvTime", XmlConvert.ToString(rcv, XmlDateTimeSerializationMode.Local));
            w.WriteAttributeString("ReplyTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Local));
            if (!string.IsNullOrEmpty(clientRequestHandle))
                w.WriteAttributeString("ClientRequestHandle", clientRequestHandle);
            w.WriteAttributeString("ServerState", "running");
            w.WriteEndElement();
        }

        static void WriteItemValue(XmlWriter w, string name, Item item, object value, DateTime time, XmlElement options)
        {
            w.WriteStartElement(name, Ns);
            if (item.Path != null) w.WriteAttributeString("ItemPath", item.Path);
            if (options != null && options.GetAttribute("ReturnItemName") == "true")
                w.WriteAttributeString("ItemName", item.Name);
            if (item.ClientHandle != null) w.WriteAttributeString("ClientItemHandle", item.ClientHandle);
            if (value != null)
            {
                if (options != null && options.GetAttribute("ReturnItemTime") == "true")
                    w.WriteAttributeString("Timestamp", XmlConvert.ToString(time, XmlDateTimeSerializationMode.Local));
                w.WriteStartElement("Value", Ns);
                w.WriteAttributeString("type", XsiNs, "xsd:" + XsdType(value));
                w.WriteString(value is byte[] ? Convert.ToBase64String((byte[])value) : value is DateTime ? XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind)
                    : value is bool ? XmlConvert.ToString((bool)value) : Convert.ToString(value, CultureInfo.InvariantCulture));
                w.WriteEndElement();
                w.WriteStartElement("Quality", Ns);
                w.WriteAttributeString("QualityField", "good");
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }

        static string XsdType(object value)
        {
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Int32: return "int";
                case TypeCode.Int16: return "short";
                case TypeCode.Int64: return "long";
                case TypeCode.UInt32: return "unsignedInt";
                case TypeCode.UInt16: return "unsignedShort";
                case TypeCode.Byte: return "unsignedByte";
                case TypeCode.SByte: return "byte";
                case TypeCode.Single: return "float";
                case TypeCode.Double: return "double";
                case TypeCode.Boolean: return "boolean";
                case TypeCode.DateTime: return "dateTime";
                default: return value is byte[] ? "base64Binary" : "string";
            }
        }

        /// <summary>A written value as the type its xsi:type names (a string when it names none of the simple types).</summary>
        static object ParseValue(XmlElement value)
        {
            string type = value.GetAttribute("type", XsiNs);
            string text = value.InnerText;
            switch (type.Substring(type.IndexOf(':') + 1))
            {
                case "int": return XmlConvert.ToInt32(text);
                case "short": return XmlConvert.ToInt16(text);
                case "long": return XmlConvert.ToInt64(text);
                case "unsignedInt": return XmlConvert.ToUInt32(text);
                case "unsignedShort": return XmlConvert.ToUInt16(text);
                case "unsignedByte": return XmlConvert.ToByte(text);
                case "byte": return XmlConvert.ToSByte(text);
                case "float": return XmlConvert.ToSingle(text);
                case "double": return XmlConvert.ToDouble(text);
                case "boolean": return XmlConvert.ToBoolean(text);
                case "dateTime": return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
                case "base64Binary": return Convert.FromBase64String(text);
                default: return text;
            }
        }

        static string Envelope(Action<XmlWriter> body)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = false }))
            {
                w.WriteStartElement("soap", "Envelope", SoapNs);
                w.WriteAttributeString("xmlns", "xsi", null, XsiNs);
                w.WriteAttributeString("xmlns", "xsd", null, XsdNs);
                w.WriteStartElement("soap", "Body", SoapNs);
                body(w);
                w.WriteEndElement();
                w.WriteEndElement();
            }
            return sb.ToString().Replace("encoding=\"utf-16\"", "encoding=\"utf-8\"");
        }

        static XmlElement FirstChild(XmlElement parent, string localName)
        {
            foreach (XmlElement e in Children(parent, localName))
                return e;
            return null;
        }

        static IEnumerable<XmlElement> Children(XmlElement parent, string localName)
        {
            if (parent == null) yield break;
            foreach (XmlNode n in parent.ChildNodes)
            {
                XmlElement e = n as XmlElement;
                if (e != null && (localName == null || e.LocalName == localName))
                    yield return e;
            }
        }
    }
}
