/*
 * Holds a base lookup list read from XML: a BaseID, a description and an array of XLBaseItem
 * entries. Initialize must run after deserialization to record the owning set name and to build a
 * hash table keyed by ItemID, though the lookup methods here scan the array and do not use that
 * table. Items can be found by ItemID or by any named property, and one named value of the match
 * can be returned. OnListChange raises ListChange on demand.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml.Serialization;

namespace NorsaVex.Compass.Setup.DataModel.LookupLists
{
    public class XLLookupBase
    {
        public event EventHandler ListChange;
        public string Description;

        [XmlElement("BaseItem")]
        public XLBaseItem[] BaseItems;

        [XmlIgnore]
        public Hashtable BaseItemTable;
        
        public string LookupSetID;
        
        [XmlAttribute("BaseID")]
        public string BaseListID;

        /// <summary>
        /// BaseItems must be non-null or the foreach throws. Hashtable.Add throws on a duplicate or
        /// null ItemID, so ItemIDs in the XML must be present and unique. Calling this again
        /// replaces the table with a fresh one.
        /// </summary>
        public void Initialize(string setName)
        {
            this.LookupSetID = setName;
            BaseItemTable = new Hashtable();
            foreach (XLBaseItem baseItem in BaseItems)
                this.BaseItemTable.Add( baseItem.ItemID, baseItem);
        }

        public override string ToString()
        {
            return BaseListID;
        }

        public void OnListChange()
        {
            // Raising is skipped when no handler is attached.
            if (this.ListChange != null)
                this.ListChange( this, EventArgs.Empty);
        }

        public XLBaseItem this[string name] { get {
            return GetBaseItem(name);
        }}

        /// <summary>
        /// Returns the first item whose ItemID equals name exactly (ordinal, case-sensitive), or
        /// null when none matches.
        /// </summary>
        public XLBaseItem GetBaseItem(string name)
        {
            foreach (XLBaseItem baseItem in BaseItems)
                if (baseItem.ItemID == name)
                    return baseItem;
            return null;
        }

        /// <summary>
        /// prop names the property to compare, and the comparison uses the fallback getters. So
        /// searching UserInterface for "ON" also finds an item whose UserInterface is empty and
        /// whose ItemID is "ON". An unknown prop throws only inside the loop, so an empty array
        /// returns null even for a bad name.
        /// </summary>
        public XLBaseItem GetBaseItem(string item, string prop)
        {
            foreach (XLBaseItem baseItem in BaseItems)
            {
                switch (prop)
                {
                    case "ItemID":
                        if (baseItem.ItemID == item)
                            return baseItem;
                        break;
                    case "UserInterface":
                        if (baseItem.UserInterface == item)
                            return baseItem;
                        break;
                    case "OPCValue":
                        if (baseItem.OPCValue == item)
                            return baseItem;
                        break;
                    case "DatabaseValue":
                        if (baseItem.DatabaseValue == item)
                            return baseItem;
                        break;
                    case "LogicalValue":
                        // Compared case-insensitively, so "TRUE" matches an item whose value is
                        // true; a null item throws here.
                        if (baseItem.LogicalValue.ToString().ToLower(CultureInfo.InvariantCulture) == item.ToLower(CultureInfo.InvariantCulture))
                            return baseItem;
                        break;
                    default:
                        throw new NotSupportedException(
                            string.Format("LookupBase has no property called '{0}' to search for", prop));
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the item by prop, then returns its entry property as a string. A miss returns null
        /// before entry is examined, so an invalid entry throws only when an item is found.
        /// </summary>
        public string GetBaseItem(string item, string prop, string entry)
        {
            XLBaseItem baseItem = GetBaseItem(item, prop);
            if (baseItem != null)
            {
                switch (entry)
                {
                    case "ItemID":
                        return baseItem.ItemID;
                    case "UserInterface":
                        return baseItem.UserInterface;
                    case "OPCValue":
                        return baseItem.OPCValue;
                    case "DatabaseValue":
                        return baseItem.DatabaseValue;
                    case "LogicalValue":
                        return baseItem.LogicalValue.ToString();
                    default:
                        throw new NotSupportedException(
                            string.Format("LookupBase has no property called '{0}' to return", entry));
                }
            }
            return null;
        }
    }
}
