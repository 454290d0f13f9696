/*
 * Builds an XML configuration document in memory through an XmlTextWriter over a MemoryStream,
 * then hands it out as a file or as a string. Calls go in this order: OpenStream, StartCMMOutput,
 * the tag and parameter writers, EndCMMOutput, then WriteToFile or GetAsString, and CloseStream
 * last, because closing drops the buffer. The parameter writers fetch a named parameter from an
 * element, map lookup values and scale numbers before writing. A missing required parameter is
 * recorded in ErrorList and also as a comment inside the XML, and FindIdOfObject hands out stable
 * numeric ids per object.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Xml;
using System.Globalization;
using log4net;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.LookupLists;

namespace NorsaVex.Compass.Setup.Controller.CMMConnection
{
    public class CLCMMConfig
    {
        /// <summary>
        /// Used by AddError to log each recorded error message.
        /// </summary>
        internal static readonly ILog TraceLogger = LogManager.GetLogger("CMMConfig");
        public const string OPCServerUrlFormat = "http://{0}:8080/OPC/DA";
        public const string OPCUrlFormat = "http://{0}:8080/OPC/DA/{1}/{2}";
        public const string ParameterOPCUrlFormat = "http://{0}:8080/OPC/DA/{1}/{2}{3}/{4}";

        public static readonly string ConfigVersion = "4.7";
        public static readonly string ConfigSchema = @"D:\Perforce\Compass\Pinta\MAIN64\CMM\xsd\CMMSetup.xsd";
        /// <summary>
        /// An empty culture name gives the invariant culture.
        /// </summary>
        public IFormatProvider ConfigFormat = new CultureInfo("");
        /// <summary>
        /// Filled only by AddError; ErrorCount reports its size.
        /// </summary>
        public ArrayList ErrorList = new ArrayList();
        /// <summary>
        /// Maps each non-null object passed to FindIdOfObject to the id it was first given; LastID
        /// is the counter those ids come from.
        /// </summary>
        private Hashtable IDTable = new Hashtable();
        public int SystemOutputBlockId;

        private XmlTextWriter ConfigStream;
        private MemoryStream MemStream;
        private int LastID;

        public CLCMMConfig()
        {
        }

        public int ErrorCount
        {
            get { return ErrorList.Count; }
        }

        /// <summary>
        /// Does nothing if a writer is already open, so repeated calls keep the current document.
        /// Until this runs, every writer that checks ConfigStream silently writes nothing.
        /// </summary>
        public void OpenStream()
        {
            if (ConfigStream != null) return;

            if (MemStream != null)
                MemStream.Close();

            MemStream = new MemoryStream();

            ConfigStream = new XmlTextWriter(MemStream, Encoding.UTF8);
            ConfigStream.Formatting = Formatting.Indented;
        }

        /// <summary>
        /// After this, WriteToFile returns false and GetAsString returns null, so read the result
        /// before closing.
        /// </summary>
        public void CloseStream()
        {
            if (ConfigStream == null) return;

            ConfigStream.Close();
            ConfigStream = null;

            MemStream.Close();
            MemStream = null;
        }

        /// <summary>
        /// Has no null check, so OpenStream must run first. It opens the root CMM element that
        /// EndCMMOutput closes.
        /// </summary>
        public void StartCMMOutput()
        {
            ConfigStream.WriteStartDocument();
            ConfigStream.WriteComment(" Copyright (c) 2019 by Northwind Instruments ");
            ConfigStream.WriteStartElement("CMM");
            ConfigStream.WriteAttributeString("ConfigVersion", ConfigVersion);
            ConfigStream.WriteAttributeString("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            ConfigStream.WriteAttributeString("xsi:noNamespaceSchemaLocation", ConfigSchema);
        }

        public void EndCMMOutput()
        {
            // Closes the root element, and WriteEndDocument closes any elements still left open.
            ConfigStream.WriteEndElement();
            ConfigStream.WriteEndDocument();
            // Flushing pushes the writer's buffered text into MemStream, so WriteToFile and
            // GetAsString see the whole document.
            ConfigStream.Flush();
            MemStream.Flush();
        }

        /// <summary>
        /// With no open stream the error is not even added to ErrorList. Otherwise it goes to the
        /// list, the log and the XML, so ErrorCount and the comments in the output agree.
        /// </summary>
        public void AddError(string param)
        {
            if (ConfigStream == null) return;

            ErrorList.Add(param);
            TraceLogger.Error(string.Format("AddError('{0}') called.", param));

            ConfigStream.WriteComment("\n" +
                "+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++\n" +
                param + "\n" +
                "++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++\n");
        }

        public void AddComment(string param)
        {
            if (ConfigStream == null) return;

            ConfigStream.WriteComment(" " + param + " ");
        }

        public void AddString(string param)
        {
            if (ConfigStream == null) return;

            ConfigStream.WriteString(param);
        }

        /// <summary>
        /// Leaves the element open; each StartTag needs a matching EndTag.
        /// </summary>
        public void StartTag(string tag, Hashtable atts)
        {
            if (ConfigStream == null) return;

            ConfigStream.WriteStartElement(tag);
            WriteAttributes(atts);
        }

        public void StartTag(string tag, string attr, string text)
        {
            if (ConfigStream == null) return;

            ConfigStream.WriteStartElement(tag);
            ConfigStream.WriteAttributeString(attr, text);
        }

        public void StartTag(string tag)
        {
            if (ConfigStream == null) return;

            ConfigStream.WriteStartElement(tag);
        }

        public void EndTag()
        {
            if (ConfigStream == null) return;

            ConfigStream.WriteEndElement();
        }


        /// <summary>
        /// Writes a complete element in one call; WriteString escapes markup characters in data.
        /// </summary>
        public void AddTag(string tag, string data, Hashtable atts)
        {
            if (ConfigStream == null) return;

            ConfigStream.WriteStartElement(tag);
            WriteAttributes(atts);

            ConfigStream.WriteString(data);
            ConfigStream.WriteEndElement();
        }

        public void AddTag(string tag, string data, string attr, string text)
        {
            if (ConfigStream == null) return;

            ConfigStream.WriteStartElement(tag);
            ConfigStream.WriteAttributeString(attr, text);

            ConfigStream.WriteString(data);
            ConfigStream.WriteEndElement();
        }

        public void AddTag(string tag, string data)
        {
            if (ConfigStream == null) return;

            ConfigStream.WriteStartElement(tag);
            ConfigStream.WriteString(data);
            ConfigStream.WriteEndElement();
        }

        public void AddTag(string tag, string attr, string text)
        {
            if (ConfigStream == null) return;

            ConfigStream.WriteStartElement(tag);
            ConfigStream.WriteAttributeString(attr, text);
            ConfigStream.WriteEndElement();
        }

        public void AddTag(string tag, string attr1, string text1, string attr2, string text2)
        {
            if (ConfigStream == null) return;

            ConfigStream.WriteStartElement(tag);
            ConfigStream.WriteAttributeString(attr1, text1);
            ConfigStream.WriteAttributeString(attr2, text2);
            ConfigStream.WriteEndElement();
        }

        public void AddTag(string tag, Hashtable atts)
        {
            if (ConfigStream == null) return;

            ConfigStream.WriteStartElement(tag);
            WriteAttributes(atts);
            ConfigStream.WriteEndElement();
        }

        public void AddTag(string tag)
        {
            if (ConfigStream == null) return;

            ConfigStream.WriteStartElement(tag);
            ConfigStream.WriteEndElement();
        }

        public void AddParameter(CLElementBase member, Enum name, string tag, string attr)
        {
            AddParameter(member, name.ToString(), tag, attr, false);
        }

        public void AddParameter(CLElementBase member, string name, string tag, string attr)
        {
            AddParameter(member, name, tag, attr, false);
        }

        public void AddParameter(CLElementBase member, Enum name, string tag, string attr, bool optional)
        {
            AddParameter(member, name.ToString(), tag, attr, optional);
        }

        /// <summary>
        /// Success depends only on the parameter existing, not on its text. A missing required
        /// parameter gives an error and an empty attribute. A missing optional one gives the
        /// element with no attribute at all.
        /// </summary>
        public void AddParameter(CLElementBase member, string name, string tag, string attr, bool optional)
        {
            if (ConfigStream == null) return;

            string text;

            // No factor, multiplier or divider: the attribute gets the parameter's text as it is
            // (lookup-mapped), as the element form does without scaling.
            if (GetParameterText(member, name, 0, 0, 0, out text))
            {
                AddTag(tag, attr, text);
            }
            else if (!optional)
            {
                AddError(string.Format(
                    "Parameter '{0}' for tag '{1}', attribute '{2}' nonexisting or empty", name, tag, attr));
                AddTag(tag, attr, "");
            }
            else
            {
                AddTag(tag, "");
            }
        }

        public void AddParameter(CLElementBase member, string name, string tag)
        {
            AddParameter(member, name, tag, 0, false, null, 0, 0);
        }

        public void AddParameter(CLElementBase member, Enum name, string tag)
        {
            AddParameter(member, name.ToString(), tag, 0, false, null, 0, 0);
        }

        public void AddParameter(CLElementBase member, string name, string tag, double factor)
        {
            AddParameter(member, name, tag, factor, false, null, 0, 0);
        }

        public void AddParameter(CLElementBase member, Enum name, string tag, double factor)
        {
            AddParameter(member, name.ToString(), tag, factor, false, null, 0, 0);
        }

        public void AddParameter(CLElementBase member, string name, string tag, int multiplier, int divider)
        {
            AddParameter(member, name, tag, 0, false, null, multiplier, divider);
        }

        public void AddParameter(CLElementBase member, Enum name, string tag, int multiplier, int divider)
        {
            AddParameter(member, name.ToString(), tag, 0, false, null, multiplier, divider);
        }

        public void AddParameter(CLElementBase member, string name, string tag, bool optional)
        {
            AddParameter(member, name, tag, 0, optional, null, 0, 0);
        }

        public void AddParameter(CLElementBase member, Enum name, string tag, bool optional)
        {
            AddParameter(member, name.ToString(), tag, 0, optional, null, 0, 0);
        }

        public void AddParameter(CLElementBase member, string name, string tag, bool optional, string def)
        {
            AddParameter(member, name, tag, 0, optional, def, 0, 0);
        }

        public void AddParameter(CLElementBase member, string name, string tag, double factor, bool optional, string def)
        {
            AddParameter(member, name, tag, factor, optional, def, 0, 0);
        }

        public void AddParameter(CLElementBase member, Enum name, string tag, double factor, bool optional, string def)
        {
            AddParameter(member, name.ToString(), tag, factor, optional, def, 0, 0);
        }

        public void AddParameter(CLElementBase member, Enum name, string tag, bool optional, string def)
        {
            AddParameter(member, name.ToString(), tag, 0, optional, def, 0, 0);
        }

        /// <summary>
        /// Element form of AddParameter. A found parameter becomes the element's text. A missing
        /// required one logs an error and writes an empty element. A missing optional one writes
        /// def, preceded by a marker comment, when def is given, and an empty element otherwise.
        /// </summary>
        public void AddParameter(CLElementBase member, string name, string tag,
            double factor, bool optional, string def, int multiplier, int divider)
        {
            if (ConfigStream == null) return;

            string text;

            if (GetParameterText(member, name, factor, multiplier, divider, out text))
            {
                AddTag(tag, text);
            }
            else if (!optional)
            {
                AddError(string.Format(
                    "Parameter '{0}' for tag '{1}' nonexisting or empty", name, tag));
                AddTag(tag);
            }
            else if (def != null)
            {
                AddComment("Default Value inserted");
                AddTag(tag, def);
            }
            else
            {
                AddTag(tag, "");
            }
        }

        /// <summary>
        /// Returns true only when member has a parameter named name; on false, text must be
        /// ignored. Steps run in order: raw text, lookup mapping, integer ratio scaling, then
        /// factor scaling, so both scalings can stack.
        /// </summary>
        private bool GetParameterText(CLElementBase member, string name,
            double factor, int multiplier, int divider, out string text)
        {
            text = string.Empty;
            CLParameterBase parameter = null;

            if (member != null)
            {
                parameter = member.ParameterList[name];

                if (parameter != null)
                {
                    text = parameter.S;
                }
            }

            // A null parameter fails this type test, so the lookup is skipped.
            if (parameter is CLLookupParameter)
            {
                string lookupValue = CLLookupListProvider.GetCMMValue(
                    ((CLLookupParameter)parameter).LookupName, text);

                // A null lookup result keeps the raw text unchanged.
                if (lookupValue != null)
                {
                    text = lookupValue;
                }
            }

            // Both values must be non-zero. For example, text "2.5", multiplier 3 and divider 2
            // give 3.75, which rounds to 4 and yields "4".
            if (multiplier != 0 && divider != 0)
            {
                double x = 0.0;
                try
                {
                    x = (CLNumberFormatter.ToNeutralDouble(text)*multiplier)/divider;
                }
                catch
                {
                    // Text that cannot be parsed becomes 0, so the output is "0" rather than an
                    // exception.
                    x = 0.0;
                }

                // Halves round away from zero, so 2.5 gives 3 and -2.5 gives -3.
                x = Math.Round(x, 0, MidpointRounding.AwayFromZero);
                text = Convert.ToInt32(x).ToString();
            }

            // Applied after any ratio scaling. For example, "1500" with factor 0.001 gives 1.5,
            // which ToCMMString then formats.
            if (factor != 0.0)
            {
                double y = 0.0;
                try
                {
                    y = CLNumberFormatter.ToNeutralDouble(text)*factor;
                }
                catch
                {
                    // Unparsable text is scaled as 0.
                    y = 0.0;
                }

                text = CLNumberFormatter.ToCMMString(y);
            }

            return parameter != null;
        }

        /// <summary>
        /// Ids start at 1 and grow by one. A null object always gets a fresh id that is never
        /// stored. A repeated object gets its first id back, so A, null, A, B yields 1, 2, 1, 3.
        /// </summary>
        public int FindIdOfObject(IMember obj)
        {
            int id = 0;

            if (obj == null)
            {
                id = ++LastID;
            }
            else if (IDTable.Contains(obj))
            {
                id = (int) IDTable[obj];
            }
            else
            {
                id = ++LastID;
                IDTable.Add(obj, id);
            }

            return id;
        }

        /// <summary>
        /// Each value is written through ToString. The order follows the Hashtable's enumeration
        /// order, not the order in which keys were added.
        /// </summary>
        private void WriteAttributes(Hashtable atts)
        {
            if (atts.Count > 0)
            {
                foreach (string key in atts.Keys)
                {
                    ConfigStream.WriteAttributeString(key, atts[key].ToString());
                }
            }
        }

        /// <summary>
        /// Copies the whole buffer as raw bytes into the file, bypassing the StreamWriter's own
        /// encoding and overwriting any existing file. Returns false only when no memory stream
        /// exists.
        /// </summary>
        public bool WriteToFile(string fileName)
        {
            if (MemStream == null) return false;

            MemStream.Flush();
            MemStream.Position = 0;

            StreamWriter wr = new StreamWriter(fileName);

            MemStream.WriteTo(wr.BaseStream);
            wr.Flush();
            wr.Close();

            return true;
        }

        /// <summary>
        /// Rewinds and decodes the buffer; the reader detects the UTF-8 byte order mark the XML
        /// writer emits. The reader is left undisposed, so MemStream stays open for CloseStream.
        /// </summary>
        public string GetAsString()
        {
            if (MemStream == null) return null;

            MemStream.Flush();
            MemStream.Position = 0;

            StreamReader rd = new StreamReader(MemStream);
            return rd.ReadToEnd();
        }
    }
}
