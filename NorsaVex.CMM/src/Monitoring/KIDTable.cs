/*
 * Maps input block IDs to value register IDs through a list of ID pairs filled by XML
 * serialization, with linear lookups in either direction. Each lookup returns the first matching
 * pair, and 0 when nothing matches or the list is null, so a 0 result can't be told apart from a
 * pair that really maps to 0.
 */
using System.Xml.Serialization;

namespace NorsaVex.CMM.Monitoring
{
    public class KIDItem
    {
        [XmlAttribute]
        public int BlockID;
        [XmlAttribute]
        public int RegisterID;
    }

    public class KIDTable
    {
        [XmlElement("IDItem")]
        public KIDItem[] IDItem;

        public bool Configure()
        {
            return true;
        }

        public int GetRegisterID(int InputID)
        {
            if (IDItem != null)
            {
                for (int i = 0; i < IDItem.Length; i++)
                {
                    if (IDItem[i].BlockID == InputID)
                        return (IDItem[i].RegisterID);
                }
            }
            return (0);
        }

        public int GetBlockID(int InputID)
        {
            if (IDItem != null)
            {
                for (int i = 0; i < IDItem.Length; i++)
                {
                    if (IDItem[i].RegisterID == InputID)
                        return (IDItem[i].BlockID);
                }
            }
            return (0);
        }

        /// <summary>
        /// True only when one entry holds both IDs together; a null list yields false.
        /// </summary>
        public bool FindPair(int BlockID, int RegisterID)
        {
            if (IDItem != null)
            {
                for (int i = 0; i < IDItem.Length; i++)
                {
                    if (IDItem[i].BlockID == BlockID && IDItem[i].RegisterID == RegisterID)
                        return (true);
                }
            }
            return (false);
        }
    }
}
