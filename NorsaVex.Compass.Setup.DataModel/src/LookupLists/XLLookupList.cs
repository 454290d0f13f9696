/*
 * Holds a named lookup list read from XML: a ListID, a BaseID and an array of XLLookupItem
 * entries, searchable by ItemID or any named property. The GetBaseItem overloads fetch the base
 * list from CLLookupListProvider using this list's ListID and forward to XLLookupBase, returning
 * null when no base list is found. Initialize records the owning set name, and OnListChange raises
 * ListChange on demand.
 */
using System;
using System.Xml.Serialization;

namespace NorsaVex.Compass.Setup.DataModel.LookupLists
{
    public class XLLookupList
    {
        public event EventHandler ListChange;
        
        public string Description;
        
        [XmlElement("ListItem")]
        public XLLookupItem[] LookupItems;

        /// <summary>
        /// Filled by Initialize with the name of the set that loaded this list.
        /// </summary>
        public string LookupSetID;

        [XmlAttribute]
        public string ListID;

        [XmlAttribute("BaseID")]
        public string BaseListID;

        public void Initialize(string setName)
        {
            this.LookupSetID = setName;
        }

        public override string ToString()
        {
            return ListID;
        }

        public void OnListChange()
        {
            if (ListChange != null)
                this.ListChange(this, EventArgs.Empty);
        }

        /// <summary>
        /// Looks up by ItemID and returns null when no item matches.
        /// </summary>
        public XLLookupItem this[string item] { get { return GetItem(item); } }

        #region GetBaseItem Functions
        public XLBaseItem GetBaseItem(string item)
        {
            // The provider is queried with this list's ListID. A null result means no base list is
            // known for it, and the lookup returns null.
            XLLookupBase lookupBase = CLLookupListProvider.GetLookupListBaseList(this.ListID);
            if (lookupBase == null)
                return null;
            return lookupBase.GetBaseItem(item);
        }

        public XLLookupItem GetItem(string item)
        {
            // Linear scan in array order, where the first exact, case-sensitive ItemID match wins.
            // LookupItems must not be null.
            foreach (XLLookupItem lookupItem in LookupItems)
                if (lookupItem.ItemID == item)
                    return lookupItem;
            return null;
        }

        public XLBaseItem GetBaseItem(string item, string prop)
        {
            XLLookupBase lookupBase = CLLookupListProvider.GetLookupListBaseList(this.ListID);
            if (lookupBase == null)
                return null;
            return lookupBase.GetBaseItem(item, prop);
        }

        /// <summary>
        /// For DefaultItem and FreeEntryItem, the item argument is ignored and the first flagged
        /// item is returned. Unlike the base list, LogicalValue is compared case-sensitively with
        /// bool.ToString(), so "True" matches but "true" does not. An item without a specified
        /// LogicalValue throws when the scan reaches it.
        /// </summary>
        public XLLookupItem GetItem(string item, string prop)
        {
            foreach (XLLookupItem lookupItem in LookupItems)
            {
                switch (prop)
                {
                    case "ItemID":
                        if (lookupItem.ItemID == item)
                            return lookupItem;
                        break;
                    case "UserInterface":
                        if (lookupItem.UserInterface == item)
                            return lookupItem;
                        break;
                    case "OPCValue":
                        if (lookupItem.OPCValue == item)
                            return lookupItem; 
                        break;
                    case "DatabaseValue":
                        if (lookupItem.DatabaseValue == item)
                            return lookupItem;
                        break;
                    case "LogicalValue":
                        if (lookupItem.LogicalValue.ToString() == item)
                            return lookupItem;
                        break;
                    case "DefaultItem":
                        if (lookupItem.DefaultItem)
                            return lookupItem;
                        break;
                    case "FreeEntryItem":
                        if (lookupItem.IsFreeEntryItem)
                            return lookupItem;
                        break;
                    default:
                        throw new NotSupportedException(
                            string.Format("LookupList has no property called '{0}' to search for", prop));
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the base list and delegates to it, so a missing base list and a missing item
        /// both give null.
        /// </summary>
        public string GetBaseItem(string item, string prop, string entry)
        {
            XLLookupBase lookupBase = CLLookupListProvider.GetLookupListBaseList(this.ListID);
            if (lookupBase == null)
                return null;
            return lookupBase.GetBaseItem(item, prop, entry);
        }

        /// <summary>
        /// Locates the item with GetItem(item, prop), then returns its entry property, or null when
        /// nothing matches; an unknown entry therefore throws only after a hit. For example,
        /// GetItem(null, "DefaultItem", "DatabaseValue") returns the default item's DatabaseValue,
        /// or its ItemID if that is empty.
        /// </summary>
        public string GetItem(string item, string prop, string entry)
        {
            XLLookupItem lookupItem = GetItem(item, prop);
            if (lookupItem != null)
            {
                switch (entry)
                {
                    case "ItemID":
                        return lookupItem.ItemID;
                    case "UserInterface":
                        return lookupItem.UserInterface;
                    case "OPCValue":
                        return lookupItem.OPCValue;
                    case "DatabaseValue":
                        return lookupItem.DatabaseValue;
                    case "LogicalValue":
                        return lookupItem.LogicalValue.ToString();
                    default:
                        throw new NotSupportedException(
                            string.Format("LookupList has no property called '{0}' to return", entry));
                }
            }
            return null;
        }
        #endregion

    }
}
