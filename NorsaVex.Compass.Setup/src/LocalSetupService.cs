/*
 * Each ISetupServer operation reads or writes one XmlSerializer file, chosen by database, value
 * type and escaped node key. A null value deletes the file. Generic parameters of a database share
 * a single file under the key "all", and plant trees are keyed by server and database. All file
 * access goes through fileLock, and success is always reported as ErrorCode 0. Exceptions
 * propagate instead, and InternalAspServer turns them into SOAP faults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup
{
    /// <summary>
    /// The setup service of this PC (ISetupServer, hosted by InternalAspServer): keeps the working
    /// copies of the setups being edited and their originals (header database "OriginalStorage") as
    /// XML files, dataDirectory/database/type/nodekey.xml. Methods have the SetupServer client's
    /// signatures.
    /// </summary>
    public class LocalSetupService
    {
        /// <summary>
        /// Used as a database folder name, so the originals sit beside the working databases under
        /// dataDirectory.
        /// </summary>
        private const string OriginalStorage = "OriginalStorage";
        private readonly string dataDirectory;
        /// <summary>
        /// Serializes every read, write and delete of this instance, since requests arrive on
        /// several pool threads.
        /// </summary>
        private readonly object fileLock = new object();
        /// <summary>
        /// Building an XmlSerializer is costly, so one per type is cached for every instance and
        /// guarded by locking the dictionary.
        /// </summary>
        private static readonly Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();

        public LocalSetupService(string dataDirectory)
        {
            this.dataDirectory = dataDirectory;
        }

        #region storage

        /// <summary>
        /// Always ErrorCode 0; the text only carries information, such as a missing file.
        /// </summary>
        private static ServerFeedBack[] Ok(string text = "")
        {
            return new[] { new ServerFeedBack { ErrorCode = 0, ErrorText = text } };
        }

        private static XmlSerializer SerializerOf(Type type)
        {
            lock (serializers)
            {
                XmlSerializer s;
                if (!serializers.TryGetValue(type, out s))
                    serializers[type] = s = new XmlSerializer(type);
                return s;
            }
        }

        private string Folder(string database, Type type)
        {
            // A null database goes to "Unknown". Array types get "Array" in place of "[]", so
            // GenParameter[] is stored under GenParameterArray.
            return Path.Combine(dataDirectory, database ?? "Unknown", type.Name.Replace("[]", "Array"));
        }

        private string FileOf(string database, Type type, string nodeKey)
        {
            // Escaping turns path characters into %xx, so a key such as a/b becomes a%2Fb.xml and
            // never creates subfolders.
            return Path.Combine(Folder(database, type), Uri.EscapeDataString(nodeKey ?? string.Empty) + ".xml");
        }

        private void Write<T>(string database, string nodeKey, T value)
        {
            lock (fileLock)
            {
                string file = FileOf(database, typeof(T), nodeKey);
                // A null value deletes the file; the Delete operations rely on this.
                if (value == null)
                {
                    if (File.Exists(file)) File.Delete(file);
                    return;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // File.Create truncates an existing file, so each save replaces the previous
                // content.
                using (FileStream stream = File.Create(file))
                    SerializerOf(typeof(T)).Serialize(stream, value);
            }
        }

        private T Read<T>(string database, string nodeKey) where T : class
        {
            lock (fileLock)
            {
                string file = FileOf(database, typeof(T), nodeKey);
                // A missing file reads as null rather than throwing.
                if (!File.Exists(file)) return null;
                using (FileStream stream = File.OpenRead(file))
                    return (T)SerializerOf(typeof(T)).Deserialize(stream);
            }
        }

        private ServerFeedBack[] Save<T>(ServerHeader header, string nodeKey, T value)
        {
            Write(header.Database, nodeKey, value);
            return Ok();
        }

        private ServerFeedBack[] Load<T>(ServerHeader header, string nodeKey, out T value) where T : class
        {
            value = Read<T>(header.Database, nodeKey);
            // Still ErrorCode 0 when nothing is stored: the out value is null and the text says
            // what was missing.
            return Ok(value == null ? "No " + typeof(T).Name + " stored for " + nodeKey : string.Empty);
        }

        /// <summary>The plant tree is kept once a database, under "server/database".</summary>
        private static string PlantOf(string nodeKey)
        {
            NodeKey key = new NodeKey(nodeKey);
            // Every key of a database maps to the same tree file, so any node key loads and saves
            // the whole plant tree.
            return key.Server + NodeKey.Separator + key.Database;
        }

        private static bool Within(string stored, NodeKey key)
        {
            // For a plant key, everything whose parsed database matches counts as inside.
            if (key.IsPlantNode)
                return new NodeKey(stored).Database == key.Database;
            // Otherwise the key itself and its descendants match. The separator is appended so
            // that key A1 does not match A10.
            return stored == key.ToString() || stored.StartsWith(key + NodeKey.Separator, StringComparison.Ordinal);
        }

        private List<GenParameter> Generic(string database)
        {
            // An empty list is returned when the file does not exist yet.
            GenParameter[] all = Read<GenParameter[]>(database, "all");
            return all == null ? new List<GenParameter>() : all.ToList();
        }

        #endregion

        #region ISetupServer

        public int GetMeasExtension(MeasurementSetup meas)
        {
            // Always 0; the measurement is not inspected.
            return 0;
        }

        public object GetOrg(string NodeKey, string TypeName)
        {
            // Originals of generic parameters are filtered by exact node key only.
            if (TypeName == typeof(GenParameter[]).Name)
                return Generic(OriginalStorage).Where(p => p.NodeKey == NodeKey).ToArray();
            if (TypeName == typeof(ServerSetupNode[]).Name)
                return Read<ServerSetupNode[]>(OriginalStorage, PlantOf(NodeKey));
            // Any other name is resolved to a type in ServerFeedBack's assembly and namespace. A
            // name ending in "[]" is resolved by its element type and turned into an array type.
            Type type = typeof(ServerFeedBack).Assembly.GetTypes().FirstOrDefault(t => t.Name == TypeName && t.Namespace == typeof(ServerFeedBack).Namespace);
            if (type == null && TypeName.EndsWith("[]"))
            {
                Type element = typeof(ServerFeedBack).Assembly.GetTypes().FirstOrDefault(t => t.Name + "[]" == TypeName && t.Namespace == typeof(ServerFeedBack).Namespace);
                type = element == null ? null : element.MakeArrayType();
            }
            if (type == null) return null;
            // Read is generic, so it is called through reflection with the resolved type; an
            // unknown type name returns null.
            return GetType().GetMethod("Read", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .MakeGenericMethod(type).Invoke(this, new object[] { OriginalStorage, NodeKey });
        }

        public void SaveOrg(string NodeKey, object obj)
        {
            if (obj == null) return;
            // Stored under the object's runtime type, so GetOrg must be asked with that type's
            // name to find it again.
            GetType().GetMethod("Write", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .MakeGenericMethod(obj.GetType()).Invoke(this, new object[] { OriginalStorage, NodeKey, obj });
        }

        public ServerFeedBack[] SaveChannelList(ServerHeader header, string NodeKey, ChannelResource[] list)
        {
            return Save(header, NodeKey, list);
        }

        /// <summary>Removes what header's database holds of NodeKey: a plant key removes the whole plant.</summary>
        public ServerFeedBack[] CleanupFiles(ServerHeader header, string NodeKey)
        {
            // Parsed once, before the loop, and reused by Within for each stored key.
            NodeKey key = new NodeKey(NodeKey);
            lock (fileLock)
            {
                string db = Path.Combine(dataDirectory, header.Database ?? "Unknown");
                if (!Directory.Exists(db)) return Ok();
                foreach (string file in Directory.GetFiles(db, "*.xml", SearchOption.AllDirectories))
                {
                    // The file name is unescaped back into the stored node key so it can be
                    // compared with Within.
                    string stored = Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(file));
                    // The shared "all" file is skipped here; its parameters are filtered one by
                    // one below.
                    if (stored != "all" && Within(stored, key))
                        File.Delete(file);
                }
            }
            // Keeps only the parameters outside the removed key. Write takes fileLock again on its
            // own.
            Write(header.Database, "all", Generic(header.Database).Where(p => !Within(p.NodeKey, key)).ToArray());
            return Ok();
        }

        public ServerFeedBack[] LoadChannel(ServerHeader header, string NodeKey, out ChannelSetupDataEx result)
        {
            return Load(header, NodeKey, out result);
        }

        public ServerFeedBack[] GetMachinestateDefinitions(ServerHeader header, string NodeKey, out MachineStateIdentifier[] result)
        {
            return Load(header, NodeKey, out result);
        }

        public ServerFeedBack[] SaveMachineStateDefinitions(ServerHeader header, string NodeKey, MachineStateIdentifier[] machinestates)
        {
            return Save(header, NodeKey, machinestates);
        }

        public ServerFeedBack[] SaveChannel(ServerHeader header, string NodeKey, ChannelSetupDataEx channel)
        {
            return Save(header, NodeKey, channel);
        }

        public ServerFeedBack[] LoadMachineState(ServerHeader header, string NodeKey, out MachineStateSetup machinestate)
        {
            return Load(header, NodeKey, out machinestate);
        }

        public ServerFeedBack[] SaveMachineState(ServerHeader header, string NodeKey, MachineStateSetup ms)
        {
            return Save(header, NodeKey, ms);
        }

        /// <summary>The channel list saved (SaveChannelList) for the module NodeKey of the rack VC6000Key.</summary>
        public ServerFeedBack[] GetSMMChannelList(ServerHeader header, string NodeKey, string VC6000Key, out ChannelResource[] ResourceList)
        {
            return Load(header, NodeKey, out ResourceList);
        }

        public ServerFeedBack[] GetMachineChannelList(ServerHeader header, string NodeKey, out ChannelResource[] ResourceList)
        {
            return Load(header, NodeKey, out ResourceList);
        }

        public ServerFeedBack[] GetVIMChannelList(ServerHeader header, string NodeKey, out ChannelResource[] ResourceList)
        {
            return Load(header, NodeKey, out ResourceList);
        }

        public ServerFeedBack[] GetImexChannelList(ServerHeader header, string NodeKey, out ChannelResource[] ResourceList)
        {
            return Load(header, NodeKey, out ResourceList);
        }

        public ServerFeedBack[] SaveRackInfo(ServerHeader header, string NodeKey, VC6000SetupEx Rack)
        {
            return Save(header, NodeKey, Rack);
        }

        public ServerFeedBack[] DeleteRackInfo(ServerHeader header, string NodeKey)
        {
            // Saving null deletes the stored rack.
            return Save<VC6000SetupEx>(header, NodeKey, null);
        }

        public ServerFeedBack[] LoadRackInfo(ServerHeader header, string NodeKey, out VC6000SetupEx Rack)
        {
            return Load(header, NodeKey, out Rack);
        }

        public ServerFeedBack[] SaveCMMInfo(ServerHeader header, string NodeKey, CMMSetup CMM)
        {
            return Save(header, NodeKey, CMM);
        }

        public ServerFeedBack[] DeleteCMMInfo(ServerHeader header, string NodeKey)
        {
            return Save<CMMSetup>(header, NodeKey, null);
        }

        public ServerFeedBack[] LoadCMMInfo(ServerHeader header, string NodeKey, out CMMSetup CMM)
        {
            return Load(header, NodeKey, out CMM);
        }

        public ServerFeedBack[] LoadPlantTree(ServerHeader header, string NodeKey, out ServerSetupNode[] nodes)
        {
            // Any key of the plant loads the one tree kept for its database.
            return Load(header, PlantOf(NodeKey), out nodes);
        }

        public ServerFeedBack[] SavePlantTree(ServerHeader header, string NodeKey, ServerSetupNode[] elements)
        {
            return Save(header, PlantOf(NodeKey), elements);
        }

        public ServerFeedBack[] RemoveDatabase(ServerHeader header, string NodeKey)
        {
            // The folder is named after the database parsed from the key, not after the header's
            // database.
            string db = Path.Combine(dataDirectory, new NodeKey(NodeKey).Database);
            lock (fileLock)
                if (Directory.Exists(db)) Directory.Delete(db, true);
            // The plant key makes CleanupFiles remove every original of that database.
            return CleanupFiles(new ServerHeader { Database = OriginalStorage }, PlantOf(NodeKey));
        }

        /// <summary>The plant node of every setup kept on this PC.</summary>
        public ServerFeedBack[] GetDatabaseListFromServer(out ServerSetupNode[] elements)
        {
            List<ServerSetupNode> plants = new List<ServerSetupNode>();
            if (Directory.Exists(dataDirectory))
                foreach (string db in Directory.GetDirectories(dataDirectory))
                {
                    string name = Path.GetFileName(db);
                    string trees = Folder(name, typeof(ServerSetupNode[]));
                    // Skips the originals and any database that has no plant tree saved.
                    if (name == OriginalStorage || !Directory.Exists(trees)) continue;
                    foreach (string file in Directory.GetFiles(trees, "*.xml"))
                    {
                        ServerSetupNode[] tree = Read<ServerSetupNode[]>(name, Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(file)));
                        if (tree != null)
                            plants.AddRange(tree.Where(n => n is PlantServerSetupNode));
                    }
                }
            elements = plants.ToArray();
            return Ok();
        }

        public ServerFeedBack[] StartSave(ServerHeader header, out StartSaveFeedback ReturnHeader)
        {
            // NewCreated is true only when the database folder did not exist before this call.
            bool exists = Directory.Exists(Path.Combine(dataDirectory, header.Database ?? "Unknown"));
            Directory.CreateDirectory(Path.Combine(dataDirectory, header.Database ?? "Unknown"));
            ReturnHeader = new StartSaveFeedback { OpenHeader = header, NewCreated = !exists };
            return Ok();
        }

        public ServerFeedBack[] EndSave(ServerHeader header)
        {
            // Each save is written immediately, so ending a save has nothing left to do.
            return Ok();
        }

        /// <summary>The parameters of NodeKey and of the nodes below it.</summary>
        public ServerFeedBack[] LoadGenericParameters(ServerHeader header, string nodeKey, out GenParameter[] parameters)
        {
            NodeKey key = new NodeKey(nodeKey);
            // A plant key returns only the parameters keyed exactly to the plant; other keys also
            // return those of their descendants.
            parameters = Generic(header.Database).Where(p => p.NodeKey == nodeKey || (!key.IsPlantNode && Within(p.NodeKey, key))).ToArray();
            return Ok();
        }

        /// <summary>Adds or replaces each parameter (by node key and name); a Deleted one is removed.</summary>
        public ServerFeedBack[] SaveGenericParameters(ServerHeader header, GenParameter[] parameters)
        {
            // Stops two calls from interleaving their read-modify-write of the "all" file. Read
            // and Write each take fileLock separately.
            lock (this)
            {
                List<GenParameter> all = Generic(header.Database);
                foreach (GenParameter p in parameters ?? new GenParameter[0])
                {
                    // A parameter is matched by node key and name, so saving (n1, Gain) twice
                    // leaves one entry. A Deleted one is removed and not added again.
                    all.RemoveAll(q => q.NodeKey == p.NodeKey && q.Name == p.Name);
                    if (p.State != SetupStatus.Deleted)
                        all.Add(p);
                }
                // The whole list is rewritten in one file.
                Write(header.Database, "all", all.ToArray());
            }
            return Ok();
        }

        public ServerFeedBack[] SaveVIMInfo(ServerHeader header, string NodeKey, VIMResource VIM)
        {
            return Save(header, NodeKey, VIM);
        }

        public ServerFeedBack[] LoadVIMInfo(ServerHeader header, string NodeKey, out VIMResource VIM)
        {
            return Load(header, NodeKey, out VIM);
        }

        public ServerFeedBack[] SaveImexInfo(ServerHeader header, string NodeKey, ImexResource imex)
        {
            return Save(header, NodeKey, imex);
        }

        public ServerFeedBack[] LoadImexInfo(ServerHeader header, string NodeKey, out ImexResource Imex)
        {
            return Load(header, NodeKey, out Imex);
        }

        #endregion
    }
}
