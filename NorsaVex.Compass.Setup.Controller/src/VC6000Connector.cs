/*
 * Keeps one process-wide connector that caches a ConnectionState per device server, keyed by
 * "server:port" in a Hashtable guarded by m_ConnectionsLock. Each public operation turns its
 * descriptor into that key, fetches the state or creates it on first use along with its
 * VC6000ComInterface, and then calls the communicator for the descriptor's slot. A read of several
 * slots must target one server and port, and the devices it reads are stored on the shared state.
 * RemoveConnection closes the communicator and drops the entry, so the next call builds a fresh
 * one. Failures are logged and returned as an MSG_ERROR value or a bool.
 */
namespace NorsaVex.Compass.Setup.Controller
{
    using NorsaVex.Common.VC6000ComLib.VC6000ComDriver;
    using NorsaVex.Common.VC6000ComLib.VC6000Data;
    using NorsaVex.Compass.Plugin;
    using log4net;
    using System;
    using System.Collections;
    using System.Diagnostics;
    using FILEID = NorsaVex.Common.VC6000ComLib.VC6000Data.ComDriverCommon.FILEID;
    using LOGOUTACTION = NorsaVex.Common.VC6000ComLib.VC6000Data.ComDriverCommon.LOGOUTACTION;

    public class VC6000Connector
    {
        /// <summary>
        /// Volatile so that a thread reading it outside the lock in GetInstance sees either null or
        /// a fully constructed instance.
        /// </summary>
        private static volatile VC6000Connector m_Connector = null;
        private static object m_InstanceLock = new object();
        protected static readonly ILog m_Logger = LogManager.GetLogger("VC6000Connector");
        /// <summary>
        /// Built once in the constructor with the installed client version, then used by
        /// WriteDevice to turn parameters and metadata into file streams.
        /// </summary>
        private FileConverter m_FileConverter;
        /// <summary>
        /// Maps a "server:port" string to its ConnectionState. Lookups, inserts and removals go
        /// through m_ConnectionsLock.
        /// </summary>
        private Hashtable m_Connections = new Hashtable();
        private readonly object m_ConnectionsLock = new object();

        /// <summary>
        /// Asks the plugin host for the help service to learn the installed client version. The
        /// converter gets "N/A" when the host is absent, when the service is not registered, or
        /// when the registered service is not an IHelpService.
        /// </summary>
        private VC6000Connector()
        {
            string clientVersion = "N/A";
            IPluginHost mgr = CLControllerPlugin.Instance.PluginHost;
            IHelpService service = null;
            if ((mgr != null) && mgr.HasPluginService("NorsaVex.Compass.Plugin.IHelpService"))
            {
                service = mgr.GetPluginService("NorsaVex.Compass.Plugin.IHelpService") as IHelpService;
            }
            if (service != null)
            {
                clientVersion = service.GetInstalledClientVersion();
            }
            this.m_FileConverter = new FileConverter(clientVersion);
            m_Logger.Debug(new StackFrame().GetMethod().Name + ": instance created");
        }

        ~VC6000Connector()
        {
            m_Logger.Debug(new StackFrame().GetMethod().Name + ": instance destroyed");
            this.m_Connections = null;
        }

        /// <summary>
        /// Uses double-checked locking. The first null test skips the lock once the instance
        /// exists. The second test, inside the lock, stops two threads that both saw null from each
        /// building an instance.
        /// </summary>
        public static VC6000Connector GetInstance()
        {
            if (m_Connector == null)
            {
                lock (m_InstanceLock)
                {
                    if (m_Connector == null)
                    {
                        m_Connector = new VC6000Connector();
                    }
                }
            }
            m_Logger.Debug(new StackFrame().GetMethod().Name + ": " + m_Connector);
            return m_Connector;
        }

        /// <summary>
        /// Returns true only when the communicator reports MSG_OK. A null descriptor, or any other
        /// status, gives false. Asking for the communicator creates and caches a connection entry
        /// if none exists yet.
        /// </summary>
        public bool IsBinaryModeSupported(ConnectionDescriptor conDesc)
        {
            MSG_ERROR status = MSG_ERROR.MSG_NOK;
            if (conDesc != null)
            {
                VC6000ComInterface communicator = this.GetCommunicator(conDesc);
                if (communicator != null)
                {
                    status = communicator.IsBinaryModeSupported();
                }
            }
            else
            {
                m_Logger.Error(new StackFrame().GetMethod().Name + ": bad arguments");
                status = MSG_ERROR.MSG_BAD_CALL;
            }
            return (status == MSG_ERROR.MSG_OK);
        }

        /// <summary>
        /// Needs a non-null descriptor, which every caller checks first. Server "host" on port 5000
        /// gives "host:5000". A null or empty server gives the empty string whatever the port, so
        /// all such descriptors share one entry.
        /// </summary>
        private string CreateKey(ConnectionDescriptor conDesc)
        {
            if ((conDesc.Server != null) && (conDesc.Server != string.Empty))
            {
                return (conDesc.Server + ":" + conDesc.Port);
            }
            return string.Empty;
        }

        private VC6000ComInterface GetCommunicator(ConnectionDescriptor conDesc)
        {
            VC6000ComInterface com = null;
            ConnectionState connection = this.GetConnection(conDesc);
            if (connection != null)
            {
                com = connection.Com;
            }
            return com;
        }

        /// <summary>
        /// Looks up the cached state. For a new key it creates a ConnectionState around a new
        /// VC6000ComInterface and stores it. The test and the insert share one lock, so two threads
        /// asking for the same key at once get the same communicator. Returns null only for a null
        /// descriptor or for an entry that is not a ConnectionState.
        /// </summary>
        private ConnectionState GetConnection(ConnectionDescriptor conDesc)
        {
            string key;
            ConnectionState state = null;
            if (conDesc != null)
            {
                key = this.CreateKey(conDesc);
                lock (this.m_ConnectionsLock)
                {
                    if (this.m_Connections.ContainsKey(key))
                    {
                        state = this.m_Connections[key] as ConnectionState;
                    }
                    else
                    {
                        state = new ConnectionState(new VC6000ComInterface(conDesc.Server, conDesc.Port));
                        this.m_Connections.Add(key, state);
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// Closes the communicator and sets Com to null before removing the entry, so code still
        /// holding the old ConnectionState finds no communicator. An unknown key does nothing and
        /// logs nothing.
        /// </summary>
        public void RemoveConnection(ConnectionDescriptor conDesc)
        {
            string key;
            ConnectionState state = null;
            if (conDesc != null)
            {
                key = this.CreateKey(conDesc);
                lock (this.m_ConnectionsLock)
                {
                    if (this.m_Connections.ContainsKey(key))
                    {
                        state = this.m_Connections[key] as ConnectionState;
                        if ((state != null) && (state.Com != null))
                        {
                            state.Com.Close();
                            state.Com = null;
                        }
                        this.m_Connections.Remove(key);
                        m_Logger.Debug(new StackFrame().GetMethod().Name + ": connection removed " + conDesc.Server + ":" + conDesc.Port);
                    }
                }
            }
            else
            {
                m_Logger.Error(new StackFrame().GetMethod().Name + ": bad arguments");
            }
        }

        public MSG_ERROR ReadDevices(ConnectionDescriptors conDescs, double readTimeout, out VC6000Device[] devices)
        {
            MSG_ERROR status = MSG_ERROR.MSG_NOK;
            devices = null;
            try
            {
                if (conDescs == null)
                {
                    m_Logger.Error(new StackFrame().GetMethod().Name + ": bad arguments");
                    return MSG_ERROR.MSG_BAD_CALL;
                }
                // An empty list counts as success, and devices stays null.
                if (conDescs.Count == 0)
                {
                    return MSG_ERROR.MSG_OK;
                }
                // Index i holds slot i+1, so descriptors for slots 1 and 3 give
                // true/false/true/false/false. A slot outside 1 to 5 throws when indexing; the
                // catch below logs it and the method returns MSG_NOK.
                bool[] slotFlags = new bool[5];
                for (int i = 1; i <= 5; i++)
                {
                    slotFlags[i - 1] = false;
                }
                // Every descriptor must name the same server and port as the first one, because a
                // single communicator reads all requested slots. Any mismatch returns MSG_BAD_CALL
                // before anything is read.
                foreach (ConnectionDescriptor descriptor in conDescs)
                {
                    if ((descriptor.Server != conDescs[0].Server) || (descriptor.Port != conDescs[0].Port))
                    {
                        m_Logger.Error(new StackFrame().GetMethod().Name + ": " + descriptor.Server + ":" + descriptor.Port.ToString() + " invalid setting");
                        return MSG_ERROR.MSG_BAD_CALL;
                    }
                    slotFlags[descriptor.Slot - 1] = true;
                }
                m_Logger.Debug(new StackFrame().GetMethod().Name + ": start " + conDescs[0].Server + ":" + conDescs[0].Port.ToString() + " slots: " + slotFlags[0].ToString() + "/" + slotFlags[1].ToString() + "/" + slotFlags[2].ToString() + "/" + slotFlags[3].ToString() + "/" + slotFlags[4].ToString() + "/ read timeout: " + readTimeout.ToString());
                ConnectionState connection = this.GetConnection(conDescs[0]);
                if ((connection != null) && (connection.Com != null))
                {
                    // The read fills devices through ref. The result is then stored on the shared
                    // state under the same lock that guards the connection table, and
                    // PrintConnections reads it from there.
                    status = connection.Com.ReadDeviceParamsSync(slotFlags, readTimeout, ref devices);
                    lock (this.m_ConnectionsLock)
                    {
                        connection.Devices = devices;
                    }
                }
                m_Logger.Debug(new StackFrame().GetMethod().Name + ": finished " + conDescs[0].Server + ":" + conDescs[0].Port.ToString() + " err: " + status);
            }
            catch (Exception exception)
            {
                m_Logger.Error(new StackFrame().GetMethod().Name + ": " + ((conDescs != null) && (conDescs.Count > 0) ? conDescs[0].ToString() : "unknown") + " exception during reading devices " + exception.Message);
            }
            return status;
        }

        /// <summary>
        /// Returns true when the cancel could not be issued: a null list, descriptors naming
        /// different servers or ports, or an exception. Returns false for an empty list and after
        /// the cancel has been requested, including when no communicator was available to call.
        /// </summary>
        public bool CancelReadDevices(ConnectionDescriptors conDescs)
        {
            MSG_ERROR status = MSG_ERROR.MSG_NOK;
            try
            {
                if (conDescs == null)
                {
                    m_Logger.Error(new StackFrame().GetMethod().Name + ": bad arguments");
                    return true;
                }
                if (conDescs.Count == 0)
                {
                    return false;
                }
                m_Logger.Debug(new StackFrame().GetMethod().Name + ": start " + conDescs[0].Server + ":" + conDescs[0].Port.ToString());
                foreach (ConnectionDescriptor descriptor in conDescs)
                {
                    if ((descriptor.Server != conDescs[0].Server) || (descriptor.Port != conDescs[0].Port))
                    {
                        m_Logger.Error(new StackFrame().GetMethod().Name + ": " + descriptor.Server + ":" + descriptor.Port.ToString() + " invalid setting");
                        return true;
                    }
                }
                // This lookup creates a new connection entry if the server had none, so cancelling
                // before any read leaves a cached communicator behind.
                VC6000ComInterface communicator = this.GetCommunicator(conDescs[0]);
                if (communicator != null)
                {
                    communicator.CancelReadDeviceParams();
                }
                status = MSG_ERROR.MSG_OK;
                m_Logger.Debug(new StackFrame().GetMethod().Name + ": finished " + conDescs[0].Server + ":" + conDescs[0].Port.ToString());
            }
            catch (Exception exception)
            {
                m_Logger.Error(new StackFrame().GetMethod().Name + ": " + ((conDescs != null) && (conDescs.Count > 0) ? conDescs[0].ToString() : "unknown") + " exception during reading devices " + exception.Message);
            }
            return (status != MSG_ERROR.MSG_OK);
        }

        /// <summary>
        /// Logs in on the descriptor's slot with the password from writeData. Null arguments give
        /// MSG_BAD_CALL. After an exception the method returns MSG_NOK, or the status already set
        /// before the throw.
        /// </summary>
        public MSG_ERROR Login(ConnectionDescriptor conDesc, VC6000WriteData writeData)
        {
            MSG_ERROR status = MSG_ERROR.MSG_NOK;
            VC6000ComInterface communicator = null;
            try
            {
                if ((conDesc != null) && (writeData != null))
                {
                    m_Logger.Debug(new StackFrame().GetMethod().Name + ": " + conDesc.ToString());
                    communicator = this.GetCommunicator(conDesc);
                    if (communicator != null)
                    {
                        status = communicator.Login(conDesc.Slot, writeData.Password);
                        if (status != MSG_ERROR.MSG_OK)
                        {
                            m_Logger.Error(new StackFrame().GetMethod().Name + ": " + conDesc.ToString() + " cannot login, err: " + status);
                        }
                    }
                    else
                    {
                        m_Logger.Error(new StackFrame().GetMethod().Name + ": " + conDesc.ToString() + " cannot get communication interface");
                    }
                }
                else
                {
                    m_Logger.Error(new StackFrame().GetMethod().Name + ": bad arguments");
                    status = MSG_ERROR.MSG_BAD_CALL;
                }
            }
            catch (Exception exception)
            {
                m_Logger.Error(new StackFrame().GetMethod().Name + ": " + ((conDesc != null) ? conDesc.ToString() : "unknown") + " exception during login " + exception.Message);
            }
            return status;
        }

        /// <summary>
        /// Logs out of the descriptor's slot and passes NEW_LOGIN_REQUESTED as the logout action.
        /// Null input and exceptions are handled the same way as in Login.
        /// </summary>
        public MSG_ERROR Logout(ConnectionDescriptor conDesc)
        {
            MSG_ERROR status = MSG_ERROR.MSG_NOK;
            VC6000ComInterface communicator = null;
            try
            {
                if (conDesc != null)
                {
                    m_Logger.Debug(new StackFrame().GetMethod().Name + ": " + conDesc.ToString());
                    communicator = this.GetCommunicator(conDesc);
                    if (communicator != null)
                    {
                        status = communicator.Logout(conDesc.Slot, LOGOUTACTION.NEW_LOGIN_REQUESTED);
                        if (status != MSG_ERROR.MSG_OK)
                        {
                            m_Logger.Error(new StackFrame().GetMethod().Name + ": " + conDesc.ToString() + " cannot logout, err: " + status);
                        }
                    }
                    else
                    {
                        m_Logger.Error(new StackFrame().GetMethod().Name + ": " + conDesc.ToString() + " cannot get communication interface");
                    }
                }
                else
                {
                    m_Logger.Error(new StackFrame().GetMethod().Name + ": bad arguments");
                    status = MSG_ERROR.MSG_BAD_CALL;
                }
            }
            catch (Exception exception)
            {
                m_Logger.Error(new StackFrame().GetMethod().Name + ": " + ((conDesc != null) ? conDesc.ToString() : "unknown") + " exception during login " + exception.Message);
            }
            return status;
        }

        /// <summary>
        /// Writes the parameter, Modbus and metadata files, in that order, to the descriptor's
        /// slot. Each write is attempted even if an earlier one failed. The returned status is that
        /// of the last write attempted, or of an earlier write that failed, so a failure is not
        /// reported as MSG_OK.
        /// </summary>
        public MSG_ERROR WriteDevice(ConnectionDescriptor conDesc, VC6000WriteData writeData)
        {
            MSG_ERROR status = MSG_ERROR.MSG_NOK;
            MSG_ERROR failed = MSG_ERROR.MSG_OK;
            VC6000ComInterface communicator = null;
            try
            {
                if ((conDesc != null) && (writeData != null))
                {
                    m_Logger.Debug(new StackFrame().GetMethod().Name + ": " + conDesc.ToString() + " params/ModbusConfig/metadata: " + (writeData.Parameters != null).ToString() + "/" + (writeData.ModbusConfiguration != null).ToString() + "/" + (writeData.MetaEntries != null).ToString());
                    // When there is nothing to write, the method returns MSG_OK without looking up
                    // a communicator, so no connection entry is created.
                    if (writeData.ContainsValues)
                    {
                        communicator = this.GetCommunicator(conDesc);
                        if (communicator != null)
                        {
                            // Each part is written whenever it is non-null, even if it is empty.
                            // For example, with an empty parameter list and two metadata entries,
                            // ContainsValues is true and the empty parameters are still sent.
                            // Writing Parameters or MetaEntries needs writeData.Device to be set,
                            // because its DeviceKey feeds the converter.
                            if (writeData.Parameters != null)
                            {
                                status = communicator.WriteFile(conDesc.Slot, FILEID.FID_ACTUALPARAMS, this.m_FileConverter.Params2FileStream(writeData.Device.DeviceKey, writeData.Parameters));
                                if (status != MSG_ERROR.MSG_OK)
                                {
                                    m_Logger.Error(new StackFrame().GetMethod().Name + ": " + conDesc.ToString() + " cannot write parameters, err: " + status);
                                    // Only the latest failure is kept. If parameters fail with one
                                    // error and the Modbus write fails with another, the Modbus
                                    // error is the one returned.
                                    failed = status;
                                }
                            }
                            if (writeData.ModbusConfiguration != null)
                            {
                                status = communicator.WriteFile(conDesc.Slot, FILEID.FID_MODBUS_CONFIG, writeData.ModbusConfiguration.Configuration);
                                if (status != MSG_ERROR.MSG_OK)
                                {
                                    m_Logger.Error(new StackFrame().GetMethod().Name + ": " + conDesc.ToString() + " cannot write Modbus configuration, err: " + status);
                                    failed = status;
                                }
                            }
                            // A metadata failure is not copied into failed, because this is the
                            // last write and its status is returned as it stands.
                            if (writeData.MetaEntries != null)
                            {
                                status = communicator.WriteFile(conDesc.Slot, FILEID.FID_META, this.m_FileConverter.MetaEntries2FileStream(writeData.Device.DeviceKey, writeData.MetaEntries));
                                if (status != MSG_ERROR.MSG_OK)
                                {
                                    m_Logger.Error(new StackFrame().GetMethod().Name + ": " + conDesc.ToString() + " cannot write metadata, err: " + status);
                                }
                            }
                            // If metadata succeeds but the parameter write failed earlier, the OK
                            // status is replaced here by the parameter error.
                            if (status == MSG_ERROR.MSG_OK)
                                status = failed;
                        }
                        else
                        {
                            m_Logger.Error(new StackFrame().GetMethod().Name + ": " + conDesc.ToString() + " cannot get communication interface");
                        }
                    }
                    else
                    {
                        m_Logger.Debug(new StackFrame().GetMethod().Name + ": " + conDesc.ToString() + " NOTHING TO BE WRITTEN");
                        status = MSG_ERROR.MSG_OK;
                    }
                }
                else
                {
                    m_Logger.Error(new StackFrame().GetMethod().Name + ": bad arguments");
                    status = MSG_ERROR.MSG_BAD_CALL;
                }
            }
            catch (Exception exception)
            {
                m_Logger.Error(new StackFrame().GetMethod().Name + ": " + ((conDesc != null) ? conDesc.ToString() : "unknown") + " exception during writing " + exception.Message);
            }
            return status;
        }

        /// <summary>
        /// Logs each cached key with whether it has a communicator and, once devices have been
        /// read, the five slot entries in order. A non-null Devices array must hold at least five
        /// entries.
        /// </summary>
        private void PrintConnections()
        {
            IDictionaryEnumerator enumerator = this.m_Connections.GetEnumerator();
            m_Logger.Debug(new StackFrame().GetMethod().Name + " start of list containing " + this.m_Connections.Count + " connections");
            while (enumerator.MoveNext())
            {
                string key = enumerator.Key as string;
                ConnectionState state = enumerator.Value as ConnectionState;
                if ((key != null) && (state != null))
                {
                    string details = (state.Com != null) ? " com: yes " : " com: no  ";
                    if (state.Devices != null)
                    {
                        for (int i = 1; i <= 5; i++)
                        {
                            details = details + " [" + i + "]: ";
                            if (state.Devices[i - 1] != null)
                            {
                                details = details + state.Devices[i - 1].ToString();
                            }
                            else
                            {
                                details = details + "empty";
                            }
                        }
                    }
                    m_Logger.Debug(new StackFrame().GetMethod().Name + key + details);
                }
                else
                {
                    m_Logger.Debug(new StackFrame().GetMethod().Name + " error in connection list ");
                }
            }
            m_Logger.Debug(new StackFrame().GetMethod().Name + " end of list");
        }
    }
}
