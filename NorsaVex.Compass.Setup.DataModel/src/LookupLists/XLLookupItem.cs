/*
 * Represents one entry of a lookup list. ItemID and DefaultItem are XML attributes, while the
 * UserInterface, DatabaseValue, OPCValue and LogicalValue values are runtime-only and are filled
 * from a base item by CopyFrom. As in the base item, the three texts fall back to ItemID when
 * empty. Reading LogicalValue throws unless it was assigned directly or copied from a base item
 * where it had been assigned. An ItemID of "FreeEntry" marks the free-entry item, and GetItem
 * reads any property by name.
 */
using System;
using System.Xml.Serialization;

namespace NorsaVex.Compass.Setup.DataModel.LookupLists
{
    public class XLLookupItem
    {
        protected string _ItemID;
        protected bool _DefaultItem;
        protected string _UserInterface;
        protected string _DatabaseValue;
        protected string _OPCValue;
        protected bool _LogicalValueSpecified = false;
        protected bool _LogicalValue = false;
        protected bool _FreeEntryItem = false;
        /// <summary>
        /// Reserved ItemID; assigning it through the ItemID setter flags the item as the free-entry
        /// item.
        /// </summary>
        private const string FreeEntry_ItemID = "FreeEntry";

        public override string ToString()
        {
            return UserInterface;
        }

        #region Persisted Properties

        [XmlAttribute]
        public string ItemID
        {
            get { return _ItemID; }
            set {
                _ItemID = value;
                // The flag is only ever set, never cleared, so changing ItemID away from
                // "FreeEntry" afterwards leaves IsFreeEntryItem true.
                if (_ItemID == FreeEntry_ItemID)
                    _FreeEntryItem = true;
            }
        }

        [XmlAttribute]
        public bool DefaultItem
        {
            get { return _DefaultItem; }
            set { _DefaultItem = value; }
        }

        /// <summary>
        /// Its value comes only from the ItemID setter.
        /// </summary>
        [XmlAttribute]
        public bool IsFreeEntryItem
        {
            get { return _FreeEntryItem; }
        }
        #endregion

        #region Runtime Properties

        /// <summary>
        /// XmlIgnore keeps these runtime values out of the XML; CopyFrom supplies them from the
        /// matching base item.
        /// </summary>
        [XmlIgnore]
        public string UserInterface
        {
            get {
                if (_UserInterface == null || _UserInterface.Length == 0)
                    return this._ItemID;
                else
                    return _UserInterface;
            }
            set { _UserInterface = value; }
        }

        [XmlIgnore]
        public string DatabaseValue
        {
            get
            {
                if (_DatabaseValue == null || _DatabaseValue.Length == 0)
                    return this._ItemID;
                else
                    return _DatabaseValue;
            }
            set { _DatabaseValue = value; }
        }

        [XmlIgnore]
        public string OPCValue
        {
            get
            {
                if (_OPCValue == null || _OPCValue.Length == 0)
                    return this._ItemID;
                else
                    return _OPCValue;
            }
            set { _OPCValue = value; }
        }

        /// <summary>
        /// Flag, if LogicalValue has been set.
        /// </summary>
        [XmlIgnore]
        internal bool LogicalValueSpecified {
            get { return _LogicalValueSpecified; }
        }

        [XmlIgnore]
        public bool LogicalValue
        {
            // Refuses to hand out a default false that was never set. As a result,
            // GetItem("LogicalValue") and searches by LogicalValue throw for such items.
            get { if (!_LogicalValueSpecified)
                throw new NotSupportedException(
                    string.Format("Reading unspecified logical value from Lookup item {0}", ItemID));
            return _LogicalValue;} 
            set { _LogicalValue = value; _LogicalValueSpecified = true; }
        }
        #endregion

        /// <summary>
        /// baseItem must not be null. The base getters already apply their fallback, so an empty
        /// base UserInterface arrives here as the base ItemID, not as empty. ItemID and DefaultItem
        /// are left unchanged. The specified flag is copied too, and an unspecified base resets
        /// LogicalValue to false, so a later read still throws.
        /// </summary>
        public void CopyFrom(XLBaseItem baseItem)
        {
            UserInterface = baseItem.UserInterface;
            DatabaseValue = baseItem.DatabaseValue;
            OPCValue = baseItem.OPCValue;
            _LogicalValueSpecified = baseItem.LogicalValueSpecified;
            if (baseItem.LogicalValueSpecified)
                _LogicalValue = baseItem.LogicalValue;
            else
                _LogicalValue = false;
        }

        /// <summary>
        /// Returns the value of the property named by <c>entry</c>.
        /// Throws a NotSupported Exception if the object has no
        /// property by that name.
        /// </summary>
        public string GetItem(string entry)
        {
            // Accepts the same names as XLBaseItem.GetItem. Asking for LogicalValue on an item
            // whose value was never specified throws from the getter.
            switch (entry)
            {
                case "ItemID":
                    return ItemID;
                case "UserInterface":
                    return UserInterface;
                case "OPCValue":
                    return OPCValue;
                case "DatabaseValue":
                    return DatabaseValue;
                case "LogicalValue":
                    return LogicalValue.ToString();
                default:
                    throw new NotSupportedException(
                        string.Format("LookupItem has no property called '{0}' to return", entry));
            }
        }
    }
}
