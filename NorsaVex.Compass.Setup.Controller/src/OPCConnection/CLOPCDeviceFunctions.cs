/*
 * Per-device OPC access for one setup element. Every call connects first and builds item URLs
 * through GetItemFromUrl. Reads are synchronous and return a converted value only when the item
 * quality is good; failures come back as null or a sentinel number instead of an exception. Writes
 * and discrete reads first read the "#Parameter Type" sub-item and switch to the "#String"
 * sub-item for discrete types. The threaded variants run on the thread pool and report their
 * results only through AddError and OnCompleted.
 */
using System;
using System.Threading;
using NorsaVex.Compass.Setup.DataModel;
using log4net;
using Opc.Da;
using NorsaVex.Common.OPCClient6000;

namespace NorsaVex.Compass.Setup.Controller.OPCConnection
{
    /// <summary>
    /// Device-level OPC reads and writes; every URL is prefixed with the equipment ID of the
    /// element's device.
    /// </summary>
    public class CLOPCDeviceFunctions : CLOPCBaseFunctions
    {
        public CLOPCDeviceFunctions(CLElementBase element)
            : base(element)
        {
        }

        /// <summary>
        /// Reads one item and checks the quality of the item taken back from the collection.
        /// </summary>
        public string ReadString(string url)
        {
            Connect(_Element);

            OPCItem6000 item = GetItemFromUrl(url);
            OPCItem6000Collection col = new OPCItem6000Collection();
            col.Add(item);
            try
            {
                // A failed read returns null instead of throwing, so callers must handle null.
                _OPCClient.ReadItemlistSync(col, false);
                // The item is taken back from the collection after the read, and that copy's
                // quality and value are used.
                item = col[0];
                if (item.QualityBits == opc_quality_bits.OPC_QUALITY_GOOD)
                {
                    // The value is returned as a string through
                    // CLOPCFunctionHelper.ConvertFromDevice.
                    return CLOPCFunctionHelper.ConvertFromDevice(item);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                _log.Error(string.Format("Error read item URL:'{0}'   Error: {1}", url, ex.Message));
                return null;
            }
        }

        /// <summary>
        /// Follows the same flow as ReadString, but hands back the raw read value instead of a
        /// converted string.
        /// </summary>
        public byte[] ReadBytes(string url)
        {
            Connect(_Element);

            OPCItem6000 item = GetItemFromUrl(url);
            OPCItem6000Collection col = new OPCItem6000Collection();
            col.Add(item);
            try
            {
                _OPCClient.ReadItemlistSync(col, false);
                item = col[0];
                if (item.QualityBits == opc_quality_bits.OPC_QUALITY_GOOD)
                {
                    // Returns null on bad quality; the cast throws when the item is not a byte
                    // array, and that is caught below.
                    return (byte[])item.ReadValue;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                _log.Error(string.Format("Error read item URL:'{0}'   Error: {1}", url, ex.Message));
                return null;
            }
        }

        /// <summary>
        /// Builds on ReadString, which connects and logs read errors itself; this method logs only
        /// conversion errors.
        /// </summary>
        public int ReadInt(string url)
        {
            try
            {
                // A null string converts to 0, not -1, so -1 signals only an unparseable value.
                return Convert.ToInt32(ReadString(url));
            }
            catch (Exception ex)
            {
                _log.Error(string.Format("Error convert to int, URL:'{0}'   Error: {1}", url, ex.Message));
                return -1;
            }
        }

        /// <summary>
        /// Works like ReadInt, with 0 as its failure value.
        /// </summary>
        public uint ReadUInt(string url)
        {
            try
            {
                // Returns 0 both for a null read and for a conversion failure.
                return Convert.ToUInt32(ReadString(url));
            }
            catch (Exception ex)
            {
                _log.Error(string.Format("Error convert to uint, URL:'{0}'   Error: {1}", url, ex.Message));
                return 0;
            }
        }

        /// <summary>
        /// Two reads in turn: the parameter type first, then the value from the URL that this type
        /// selects.
        /// </summary>
        public string ReadDiscrete(string url)
        {
            Connect(_Element);

            try
            {
                // The parameter type is read first because discrete parameters must be addressed
                // through their "#String" sub-item.
                OPCItem6000 item = GetItemFromUrl(url + "#Parameter Type");
                OPCItem6000Collection col = new OPCItem6000Collection();
                col.Add(item);

                _OPCClient.ReadItemlistSync(col, true);

                if (item.QualityBits != opc_quality_bits.OPC_QUALITY_GOOD)
                {
                    _log.Error(string.Format("Bad Quality while reading property from {0}", url));
                    // A bad-quality read is both logged and recorded as an element error before
                    // null is returned.
                    AddError(_Element, string.Format("Bad Quality while reading property from {0}", url));
                    return null;
                }

                // For "Discrete" and "DiscreteTS" the text form is read instead of the raw value.
                if (item.ReadValue.ToString() == "Discrete" || item.ReadValue.ToString() == "DiscreteTS")
                {
                    url = url + "#String";
                }

                // The second read reuses the collection after clearing it, and uses the URL with
                // "#String" appended when the type is discrete.
                item = GetItemFromUrl(url);
                col.Clear();
                col.Add(item);

                _OPCClient.ReadItemlistSync(col, false);

                if (item.QualityBits != opc_quality_bits.OPC_QUALITY_GOOD)
                {
                    _log.Error(string.Format("Bad Quality while reading {0}", url));
                    AddError(_Element, string.Format("Bad Quality while reading {0}", url));
                    return null;
                }

                item = col[0];
                if (item.QualityBits == opc_quality_bits.OPC_QUALITY_GOOD)
                {
                    return CLOPCFunctionHelper.ConvertFromDevice(item);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                _log.Error(string.Format("Error read item URL:'{0}'   Error: {1}", url, ex.Message));
                return null;
            }
        }

        /// <summary>
        /// Writes straight to the given URL without checking the parameter type.
        /// </summary>
        public bool WriteTemp(string url, object val)
        {
            Connect(_Element);

            try
            {
                // The value travels inside the item built for the write.
                OPCItem6000 item = GetItemFromUrl(url, val);
                // The write uses the helper's password. True means only that no exception was
                // thrown.
                _OPCClient.WriteDeviceControlItemSync(item, CLOPCFunctionHelper.PASSWORD);

                return true;
            }
            catch (Exception e)
            {
                _log.Error("Error write device control string, " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Same type check as ReadDiscrete; with throwException false, every failure is reported
        /// only through the return value.
        /// </summary>
        public bool WriteDeviceControl(string url, object val, bool throwException)
        {
            Connect(_Element);

            try
            {
                OPCItem6000 item = GetItemFromUrl(url + "#Parameter Type", val);
                OPCItem6000Collection col = new OPCItem6000Collection();
                col.Add(item);
                // The target's parameter type is read before anything is written.
                _OPCClient.ReadItemlistSync(col, true);

                // With throwException true, this exception is thrown inside the try block and
                // caught below. It is then logged and thrown again, wrapped as "Error writing
                // device control string, Bad Quality while reading property from …".
                if (item.QualityBits != opc_quality_bits.OPC_QUALITY_GOOD)
                    if (throwException)
                        throw new BaseException(string.Format("Bad Quality while reading property from {0}", url));
                    else
                        return false;

                if (item.ReadValue.ToString() == "Discrete" || item.ReadValue.ToString() == "DiscreteTS")
                {
                    url = url + "#String";
                }

                // Writes to the URL chosen by the type check, with "#String" appended for discrete
                // types.
                item = GetItemFromUrl(url, val);
                _OPCClient.WriteDeviceControlItemSync(item, CLOPCFunctionHelper.PASSWORD);

                return true;
            }
            catch (Exception e)
            {
                _log.Error("Error write device control string, " + e.Message);
                if (throwException)
                    throw new BaseException("Error writing device control string, " + e.Message);
                else
                    return false;
            }
        }

        /// <summary>
        /// Bundles URL and value into one object because a thread-pool work item takes a single
        /// state argument.
        /// </summary>
        public class WriteDeviceControlParameters
        {
            public string Url;
            public object Val;

            public WriteDeviceControlParameters(string url, object val)
            {
                Url = url;
                Val = val;
            }
        }

        /// <summary>
        /// Always returns true; the outcome is reported later through AddError and OnCompleted.
        /// </summary>
        public bool WriteDeviceControlInThread(string url, object val)
        {
            WriteDeviceControlParameters para = new WriteDeviceControlParameters(url, val);
            ThreadPool.QueueUserWorkItem(WriteDeviceControlThread, para);

            return true;
        }

        private void WriteDeviceControlThread(object obj)
        {
            // This return happens before the try block, so this path raises no OnCompleted.
            if (!(obj is WriteDeviceControlParameters))
            {
                AddError(_Element, "Invalid call parameters");
                return;
            }

            WriteDeviceControlParameters para = obj as WriteDeviceControlParameters;

            string url = para.Url;
            object val = para.Val;

            Connect(_Element);
            try
            {
                OPCItem6000 item = GetItemFromUrl(url + "#Parameter Type", val);
                OPCItem6000Collection col = new OPCItem6000Collection();
                col.Add(item);
                _OPCClient.ReadItemlistSync(col, true);

                if (item.QualityBits != opc_quality_bits.OPC_QUALITY_GOOD)
                {
                    _log.Error(string.Format("Bad Quality while reading property from {0}", url));
                    AddError(_Element, string.Format("Bad Quality while reading property from {0}", url));
                    return;
                }

                if (item.ReadValue.ToString() == "Discrete" || item.ReadValue.ToString() == "DiscreteTS")
                {
                    url = url + "#String";
                }

                // Unlike WriteDeviceControl, this path reads the target value back before writing,
                // so it can compare it with the value to be written.
                item = GetItemFromUrl(url, val);
                col.Clear();
                col.Add(item);
                // The read uses the item that also carries the value to write, so ReadValue and
                // WriteValue can be compared on the same item.
                _OPCClient.ReadItemlistSync(col, false);

                if (item.QualityBits != opc_quality_bits.OPC_QUALITY_GOOD)
                {
                    _log.Error(string.Format("Bad Quality while reading {0}", url));
                    AddError(_Element, string.Format("Bad Quality while reading {0}", url));
                    return;
                }

                // Skips the write when the device already holds the value; only string values are
                // compared, so other types are always written.
                if (item.ReadValue is string && item.WriteValue is string && (string)item.ReadValue == (string)item.WriteValue)
                    return; // READ == WRITE, no need to write !

                _OPCClient.WriteDeviceControlItemSync(item, CLOPCFunctionHelper.PASSWORD);
                // Blocks this worker until the device has finished, so OnCompleted fires only
                // after the write has settled.
                _OPCClient.WaitForDevice(item.GetDeviceName());
            }
            catch (Exception e)
            {
                _log.Error("Error write device control string, " + e.Message);
                AddError(_Element, "Error writing device control string, " + e.Message);
            }
            finally
            {
                // OnCompleted runs on every path, including early returns, so waiters are always
                // released.
                OnCompleted();
            }
        }

        /// <summary>
        /// Connects, then asks the base class for the connection state of this element, passing
        /// false.
        /// </summary>
        public EOPCXMLError CheckDevice()
        {
            Connect(_Element);
            return CheckDeviceConnection(_Element,false);
        }

        /// <summary>
        /// Scan the name space in a background thread
        /// </summary>
        public void ScanNameSpace()
        {
            // Returns at once; the result arrives later through AddError and OnCompleted on the
            // worker thread.
            ThreadPool.QueueUserWorkItem(ScanNameSpaceThread, _Element);
        }

        private void ScanNameSpaceThread(object val)
        {
            try
            {
                // When the connection fails, a no-connection error is recorded; the return still
                // passes through the finally block, so OnCompleted is raised.
                if (!Connect(_Element))
                {
                    AddError(
                        _Element, EOPCXMLError.NoOpcServerConnection);
                    return;
                }
                // All failures are reported as NoOpcServerConnection, whatever the cause.
                _OPCClient.ScanNamespace();
            }
            catch (OPCClient6000Exception ocex)
            {
                _log.Error("Error scan name space: " + ocex);
                AddError(_Element, EOPCXMLError.NoOpcServerConnection);
                return;
            }
            catch (Exception ex)
            {
                NorsaVex.Compass.ErrorHandler.GetInstance().Error("Error scan name space", ex);
                AddError(_Element, EOPCXMLError.NoOpcServerConnection);
                return;
            }
            finally
            {
                OnCompleted();
            }
        }

        #region private functions

        /// <summary>
        /// Both overloads join the device equipment id and the relative URL with "/", so a read of
        /// url + "#Parameter Type" addresses "&lt;equipment id&gt;/&lt;url&gt;#Parameter Type". The
        /// second overload also carries the value to write.
        /// </summary>
        private OPCItem6000 GetItemFromUrl(string url)
        {
            return new OPCItem6000(CLOPCFunctionHelper.GetDeviceEquipmentId(_Element) + "/" + url);
        }

        private OPCItem6000 GetItemFromUrl(string url, object val)
        {
            return new OPCItem6000(CLOPCFunctionHelper.GetDeviceEquipmentId(_Element) + "/" + url, val);
        }

        #endregion

    }
}
