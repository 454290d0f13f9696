/*
 * Keeps a list of name/value Property entries with one entry per name, filled from an XML property
 * array and returned as one. Lookups scan the list in order and compare names with ordinal string
 * equality. Setting an existing name overwrites its value in place, so entries keep the order in
 * which each name first appeared.
 */
using System.Collections.Generic;
using log4net;

namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
    public class CLVimPropertyBag
    {
        protected static readonly ILog Logger = LogManager.GetLogger("VimConnection");
        /// <summary>
        /// Created lazily by Bag on first use.
        /// </summary>
        private List<Property> _Bag;

        public CLVimPropertyBag()
        {
        }

        public CLVimPropertyBag(Property[] xml)
        {
            ReadProperties(xml);
        }

        public void WriteProperty(string name, string value)
        {
            SetProperty(name, value);
        }

        /// <summary>
        /// Returns def when the name is missing or its value is null.
        /// </summary>
        public string ReadProperty(string name, string def = null)
        {
            return GetProperty(name) ?? def;
        }

        /// <summary>
        /// Null input is ignored. For duplicate names in the array the last value wins: a=1 then
        /// a=2 leaves one entry, a=2.
        /// </summary>
        public void ReadProperties(Property[] xml)
        {
            if (xml == null) return;
            foreach (var property in xml)
            {
                SetProperty(property.name, property.Value);
            }
        }

        /// <summary>
        /// Returns a new array on each call, holding the same Property objects as the list.
        /// </summary>
        public Property[] WriteProperties()
        {
            return Bag.ToArray();
        }

        protected List<Property> Bag
        {
            get
            {
                if (_Bag == null)
                    _Bag = new List<Property>();
                return _Bag;
            }
        }

        private Property GetPropertyItem(string name)
        {
            foreach (var property in Bag)
            {
                if (property.name == name)
                    return property;
            }
            return null;
        }

        private string GetProperty(string name)
        {
            var prop = GetPropertyItem(name);
            return (prop != null) ? prop.Value : null;
        }

        /// <summary>
        /// Appends a new entry only when the name is absent; otherwise it replaces the value of the
        /// existing entry.
        /// </summary>
        private void SetProperty(string name, string text)
        {
            var prop = GetPropertyItem(name);
            if (prop == null)
            {
                prop = new Property();
                prop.name = name;
                Bag.Add(prop);
            }
            prop.Value = text;
        }
    }
}
