/*
 * Wraps one note record from the server for display, exposing its time, node, user and text,
 * converted on each read. It builds a tree element for the noted node on demand. A private id
 * class parses the record's key with NodeKey for server, database, node id and machine state. It
 * combines these with the record's node name into a chained string key.
 */
using System;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.TreeInternals;

using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NodeType = NorsaVex.Compass.WebServiceDef.LogViewService.NodeType;

namespace NorsaVex.Compass.DataModel
{
    public class Note
    {
        private NoteItem serverItem;
        private Id treeElementId;

        /// <summary>
        /// Only code in the same assembly creates notes, and the id is built once from the same
        /// record.
        /// </summary>
        internal Note(NoteItem item)
        {
            this.serverItem = item;
            treeElementId = new Id(item); 
        }


        /// <summary>
        /// Converts the raw server value through UnixTime; ServerTime gives the same value
        /// unconverted.
        /// </summary>
        public DateTime Time { get { return NorsaVex.CompassCore.DataCollectorFacade.DataModel.UnixTime.ToDateTime(serverItem.time); } }
        public double ServerTime { get { return serverItem.time; } }
        public int NodeId { get { return treeElementId.NodeId; } }
        public string NodeName { get { return TreeElementId.NodeName; } }
        public NodeType NodeType { get { return serverItem.nodeType; } }
        public string DatabaseName { get { return TreeElementId.Database; } }
        public string User { get { return serverItem.user.unichar; } }
        /// <summary>
        /// Every "\n" becomes "\r\n", so "a\nb" is returned as "a\r\nb".
        /// </summary>
        public string TheNote { get { return serverItem.note.unichar.Replace("\n", "\r\n"); } }

        /// <summary>
        /// Removes every "\r" and turns newlines and tabs into spaces, so "a\r\nb\tc" becomes "a b
        /// c".
        /// </summary>
        public string OneLinerNote { get { return serverItem.note.unichar.Replace("\r", "").Replace("\n", " ").Replace("\t", " "); } }

        /// <summary>
        /// A new element is created from the record on every read, so two reads give two distinct
        /// objects.
        /// </summary>
        public ITreeElement Element 
        { 
            get 
            {
                ElementCreator creator = new ElementCreator();
                return creator.CreateElementFromNoteNode(serverItem);
            } 
        }

        public ITreeElementId TreeElementId { get { return treeElementId; } }


        // this is a chained id, Server/Database/Nodename/MachineState/Measurement.
        // so a strange sequence of characters is needed to link them: "___"
        //
        // This id should not be confused with the keys used in the database, which should be made available otherwise
        private class Id : ITreeElementId
        {
            /// <summary>
            /// Separator between the chained parts of Key.
            /// </summary>
            private const string keySpacer = "___";

            private NoteItem itemFromServer;
            private NodeKey key;
            
            public Id(NoteItem itemFromServer)
            {
                this.itemFromServer = itemFromServer;
                key = new NodeKey(itemFromServer.key);
            }

            public string Server { get { return key.Server; } }
            public string Database { get { return key.Database; } }
            public int NodeId { get { return key.NodeId; } }

            public string NodeName { get { return itemFromServer.nodeName.unichar; } }
            /// <summary>
            /// The state name is formatted for the key's server, as in MachineStateProvider.
            /// </summary>
            public string MachineStateName { get { return MachineState.Instance.AsString(key.MachineState,Server); } }

            public bool Is6000Node { get { return false; } }

            public MeasurementId Measurement {get {return null;}}

            /// <summary>
            /// For server "S", database "D", node "N" and state name "Run" this gives
            /// "S___D___N___Run"; Measurement is always null here, so no suffix is added.
            /// </summary>
            public string Key 
            {
                get
                {
                    string theKey = Server + keySpacer + Database + keySpacer + NodeName + keySpacer + MachineStateName.ToString();
                    if(Measurement != null)
                        theKey += keySpacer + Measurement.ToString();
                    return theKey;
                }
            }
        }
    }
}
