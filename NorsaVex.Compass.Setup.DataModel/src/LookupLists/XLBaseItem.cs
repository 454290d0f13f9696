/*
 * Holds one entry of a base lookup list as XML attributes: an ItemID key, plus UserInterface,
 * DatabaseValue and OPCValue texts that each fall back to ItemID when empty, and a LogicalValue
 * with a flag that records whether it was assigned. GetItem reads any of these by name and returns
 * it as a string, so callers can choose the column at run time.
 */
using System;
using System.Xml.Serialization;

namespace NorsaVex.Compass.Setup.DataModel.LookupLists
{
    public class XLBaseItem
    {
        /// <summary>
        /// The display text is UserInterface, so an item with no UserInterface shows its ItemID.
        /// </summary>
        public override string ToString()
        {
            return UserInterface;
        }
        #region Xml Properties
        protected string _ItemID;
        [XmlAttribute]
        public string ItemID
        {
            get { return _ItemID; }
            set { _ItemID = value; }
        }

        protected string _UserInterface;
        [XmlAttribute]
        public string UserInterface
        {
            // A null or empty stored text yields ItemID instead. For example, ItemID "ON" with no
            // UserInterface returns "ON". DatabaseValue and OPCValue below use the same fallback.
            get { if (_UserInterface == null || _UserInterface.Length == 0)
                    return _ItemID;
                  else
                    return _UserInterface;
            }
            set { _UserInterface = value; }
        }

        protected string _DatabaseValue;
        [XmlAttribute]
        public string DatabaseValue
        {
            get { if (_DatabaseValue == null || _DatabaseValue.Length == 0)
                    return _ItemID;
                  else
                    return _DatabaseValue;
            }
            set { _DatabaseValue = value; }
        }

        protected string _OPCValue;
        [XmlAttribute]
        public string OPCValue
        {
            get { if (_OPCValue == null || _OPCValue.Length == 0)
                    return _ItemID;
                  else
                    return _OPCValue;
            }
            set { _OPCValue = value; }
        }

        /// <summary>
        /// Stays false until the LogicalValue setter runs, which lets XLLookupItem.CopyFrom tell an
        /// assigned false from a default false.
        /// </summary>
        protected bool _LogicalValueSpecified = false;
        /// <summary>
        /// Flag, if LogicalValue has been set.
        /// </summary>
        [XmlIgnore]
        internal bool LogicalValueSpecified {
            get { return _LogicalValueSpecified; }
        }

        protected bool _LogicalValue = false;
        [XmlAttribute]
        public bool LogicalValue
        {
            get { return _LogicalValue; }
            // Any assignment marks the value as specified, including an assignment of false.
            // Nothing in this class clears the flag again.
            set { _LogicalValue = value; _LogicalValueSpecified = true; }
        }
        #endregion

        /// <summary>
        /// Returns the value of the property named by <c>entry</c>.
        /// Throws a NotSupported Exception if the object has no
        /// property by that name.
        /// </summary>
        public string GetItem(string entry)
        {
            // Names are matched case-sensitively, and any other name, including null, reaches the
            // default branch and throws. LogicalValue comes back as bool.ToString(), so "True" or
            // "False".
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
