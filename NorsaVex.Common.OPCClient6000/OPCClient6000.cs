// NorsaVex.Common.OPCClient6000: the rack OPC client of the setup controller (002), written from its callers.
// Reads and the server check go over OPC XML-DA through 013's DAClient; 013 offers no Write or Browse, so those
// calls raise OPCClient6000Exception. The DCOM form ("opcda://host") is Windows-only and is refused.
using System;
using System.Collections;
using System.Threading;
using NorsaVex.Compass.OpcXmlClientLib;
using NorsaVex.Compass.OpcXmlClientLib.XMLService;

namespace NorsaVex.Common.OPCClient6000
{
    public enum EnumOPCClientException
    {
        UnknownError,
        ItemNotFound,
        ServerNotAvailable,
        DeviceNotAvailable,
        NotSupported,
    }

    public class OPCClient6000Exception : Exception
    {
        public OPCClient6000Exception(EnumOPCClientException code)
            : this(code, code.ToString())
        {
        }

        public OPCClient6000Exception(EnumOPCClientException code, string message)
            : base(message)
        {
            ExceptionCode = code;
        }

        public EnumOPCClientException ExceptionCode { get; private set; }
    }

    /// <summary>OPC DA quality of an item; good is 192. The other classes give it under the names the callers use.</summary>
    public enum opc_quality_bits
    {
        OPC_QUALITY_BAD = 0x00,
        OPC_QUALITY_GOOD = 0xC0,
    }

    public static class VARIANTQUALITYBITS
    {
        public const opc_quality_bits VARIANT_QUALITY_GOOD = opc_quality_bits.OPC_QUALITY_GOOD;
    }

    public static class CL6000Constants
    {
        public static class QualityBits
        {
            public const opc_quality_bits Good = opc_quality_bits.OPC_QUALITY_GOOD;
        }
    }

    /// <summary>One item "equipmentId/path[#sub item]" with the value to write and the value read.</summary>
    public class OPCItem6000
    {
        public static class EnumOpcQuality
        {
            public const opc_quality_bits GOOD = opc_quality_bits.OPC_QUALITY_GOOD;
            public const opc_quality_bits OPC_QUALITY_GOOD = opc_quality_bits.OPC_QUALITY_GOOD;
            public const opc_quality_bits BAD = opc_quality_bits.OPC_QUALITY_BAD;
        }

        public enum EnumVerifyError
        {
            versNotVerified,
            versOk,
            versInvalidValue,
        }

        public OPCItem6000(string itemUrl)
            : this(itemUrl, null)
        {
        }

        public OPCItem6000(string itemUrl, object writeValue)
        {
            ItemUrl = itemUrl;
            WriteValue = writeValue;
            QualityBits = opc_quality_bits.OPC_QUALITY_BAD;
        }

        public string ItemUrl { get; private set; }
        public string ItemName { get { return ItemUrl; } }
        public string FullItemName { get { return ItemUrl; } }
        public object WriteValue { get; set; }
        public object ReadValue { get; set; }
        public opc_quality_bits QualityBits { get; set; }
        public object UserTag { get; set; }
        public EnumVerifyError VerificationStatus { get; set; }

        /// <summary>Type of the value read (or of the value to write before a read).</summary>
        public Type DataType
        {
            get
            {
                object v = ReadValue ?? WriteValue;
                return v == null ? null : v.GetType();
            }
        }

        public string GetItemUrl()
        {
            return ItemUrl;
        }

        /// <summary>The equipment id: the part before the first '/'.</summary>
        public string GetDeviceName()
        {
            int i = ItemUrl.IndexOf('/');
            return i < 0 ? ItemUrl : ItemUrl.Substring(0, i);
        }

        public override string ToString()
        {
            return ItemUrl;
        }
    }

    public class OPCItem6000Collection : CollectionBase
    {
        public OPCItem6000 this[int index]
        {
            get { return (OPCItem6000)List[index]; }
            set { List[index] = value; }
        }

        public int Add(OPCItem6000 item)
        {
            return List.Add(item);
        }

        public void Remove(int index)
        {
            RemoveAt(index);
        }
    }

    /// <summary>Client of one OPC server, "http://host:port" (OPC XML-DA) or "opcda://host" (DCOM).</summary>
    public class OPCClient6000
    {
        private const string XmlService = "/OPC/DA";
        private const int DeviceWaitTimeout = 10000;
        private readonly DAClient m_Client;

        public OPCClient6000(string hostName)
        {
            HostName = hostName;
            if (hostName.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                m_Client = DAClient.CreateInstance(hostName + XmlService);
        }

        public string HostName { get; private set; }

        private DAClient Client
        {
            get
            {
                if (m_Client == null)
                    throw new OPCClient6000Exception(EnumOPCClientException.NotSupported, "OPC DA over DCOM is not available: " + HostName);
                return m_Client;
            }
        }

        public bool IsServerRunning()
        {
            ServerStatus status;
            return m_Client != null && m_Client.GetStatus(out status);
        }

        /// <summary>Reads every item; each gets its value and quality (bad when the server gave none).</summary>
        public void ReadItemlistSync(OPCItem6000Collection items, bool throwOnBadQuality)
        {
            if (items.Count == 0)
                return;
            ItemValue[] values = new ItemValue[items.Count];
            for (int i = 0; i < items.Count; i++)
                values[i] = new ItemValue { ItemName = items[i].ItemUrl, ClientItemHandle = i.ToString() };
            string[] errors;
            if (!Client.Read(ref values, out errors))
                throw new OPCClient6000Exception(EnumOPCClientException.ServerNotAvailable, HostName + ": " + string.Join("; ", errors));
            foreach (OPCItem6000 item in items)
            {
                item.ReadValue = null;
                item.QualityBits = opc_quality_bits.OPC_QUALITY_BAD;
            }
            for (int i = 0; values != null && i < values.Length; i++)
            {
                ItemValue v = values[i];
                int index;
                OPCItem6000 item = null;
                if (v.ClientItemHandle != null && int.TryParse(v.ClientItemHandle, out index) && index < items.Count)
                    item = items[index];
                else if (i < items.Count && items[i].ItemUrl == v.ItemName)
                    item = items[i];
                if (item == null)
                    continue;
                item.ReadValue = v.Value;
                bool good = v.ResultID == null && (v.Quality == null || v.Quality.QualityField == qualityBits.good);
                item.QualityBits = good ? opc_quality_bits.OPC_QUALITY_GOOD : opc_quality_bits.OPC_QUALITY_BAD;
                if (!good && throwOnBadQuality && v.ResultID != null)
                    throw new OPCClient6000Exception(EnumOPCClientException.ItemNotFound, item.ItemUrl);
            }
        }

        /// <summary>True when the device's equipment id item can be read with good quality.</summary>
        public bool IsDeviceInNamespace(string equipmentId)
        {
            OPCItem6000Collection col = new OPCItem6000Collection();
            OPCItem6000 item = new OPCItem6000(equipmentId + "/DEVICE INFO/Equipment ID");
            col.Add(item);
            ReadItemlistSync(col, false);
            return item.QualityBits == opc_quality_bits.OPC_QUALITY_GOOD;
        }

        /// <summary>Waits until the device answers, at most DeviceWaitTimeout ms.</summary>
        public bool WaitForDevice(string equipmentId)
        {
            DateTime end = DateTime.Now.AddMilliseconds(DeviceWaitTimeout);
            do
            {
                try
                {
                    if (IsDeviceInNamespace(equipmentId))
                        return true;
                }
                catch (OPCClient6000Exception)
                {
                }
                Thread.Sleep(500);
            }
            while (DateTime.Now < end);
            return false;
        }

        public void ScanNamespace()
        {
            if (!IsServerRunning())
                throw new OPCClient6000Exception(EnumOPCClientException.ServerNotAvailable, HostName);
        }

        public OPCItem6000 GetRoot()
        {
            return new OPCItem6000(string.Empty);
        }

        public void BrowseBranch(OPCItem6000 branch, string filter, out OPCItem6000Collection items)
        {
            throw new OPCClient6000Exception(EnumOPCClientException.NotSupported, "Browse is not offered by the OPC XML-DA client (013)");
        }

        public void WriteItemlistSync(OPCItem6000Collection items, string timeout)
        {
            throw new OPCClient6000Exception(EnumOPCClientException.NotSupported, "Write is not offered by the OPC XML-DA client (013)");
        }

        public void WriteDeviceControlItemSync(OPCItem6000 item, string password)
        {
            throw new OPCClient6000Exception(EnumOPCClientException.NotSupported, "Write is not offered by the OPC XML-DA client (013)");
        }

        /// <summary>Reads each item back and marks it valid when the read value equals the value to write.</summary>
        public void VerifyItemlist(OPCItem6000Collection items)
        {
            ReadItemlistSync(items, false);
            foreach (OPCItem6000 item in items)
            {
                if (item.QualityBits != opc_quality_bits.OPC_QUALITY_GOOD)
                    item.VerificationStatus = OPCItem6000.EnumVerifyError.versNotVerified;
                else if (item.WriteValue != null && !Equals(Convert.ToString(item.WriteValue), Convert.ToString(item.ReadValue)))
                    item.VerificationStatus = OPCItem6000.EnumVerifyError.versInvalidValue;
                else
                    item.VerificationStatus = OPCItem6000.EnumVerifyError.versOk;
            }
        }
    }
}
