/*
 * Holds the list of servers with their databases and a selected flag. It serializes that list as
 * an array and rebuilds the list in OnDeserialization.
 */
namespace NorsaVex.Compass.LogView
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

    [Serializable]
    public class SelectionList : ISerializable, IDeserializationCallback
    {
        /// <summary>
        /// The live list. After deserialization it stays null until OnDeserialization has run.
        /// </summary>
        public List<CvmServerSelect> Servers;
        /// <summary>
        /// Holds the servers as an array only while serializing or deserializing.
        /// </summary>
        private CvmServerSelect[] serverList;

        public SelectionList()
        {
            this.Servers = new List<CvmServerSelect>();
        }

        public SelectionList(SerializationInfo info, StreamingContext context)
        {
            this.serverList = (CvmServerSelect[])info.GetValue("serverList", typeof(CvmServerSelect[]));
        }

        /// <summary>
        /// Adds a server once per Name, copying its DatabaseList and marking it selected. A second
        /// server with the same name is ignored, even if its databases differ.
        /// </summary>
        public void Ad(CvmServer cvm)
        {
            if (!this.Contains(cvm))
            {
                this.Servers.Add(new CvmServerSelect
                {
                    DatabaseList = cvm.DatabaseList,
                    Name = cvm.Name,
                    Selected = true
                });
            }
        }

        /// <summary>
        /// Matches by Name alone, using ordinal string equality.
        /// </summary>
        public bool Contains(CvmServer cvm)
        {
            return this.Servers.Find(x => x.Name == cvm.Name) != null;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            this.serverList = this.Servers.ToArray();
            info.AddValue("serverList", this.serverList);
        }

        /// <summary>
        /// Runs after the formatter has finished the object graph, so the array elements are
        /// complete when they are copied into the new list.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            this.Servers = new List<CvmServerSelect>(this.serverList);
        }
    }
}
