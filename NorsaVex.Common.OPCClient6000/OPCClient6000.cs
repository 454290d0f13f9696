// NorsaVex.Common.OPCClient6000: the rack OPC client of the setup controller (002), written from its callers.
// Reads and the server check go over OPC XML-DA through 013's DAClient, writes and browsing through 013's
// XMLService proxy (the OPC XML-DA Write and Browse operations). The DCOM form ("opcda://host") is Windows-only
// and is refused.
using System;
using System.Collections;
using System.Net;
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
        private readonly Service m_Service;

        public OPCClient6000(string hostName)
        {
            HostName = hostName;
            if (hostName.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                m_Client = DAClient.CreateInstance(hostName + XmlService);
                m_Service = new Service { Url = hostName + XmlService };
            }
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

        /// <summary>Walks the server's whole namespace from the root, branch by branch.</summary>
        public void ScanNamespace()
        {
            // GetRoot checks that the server answers.
            ScanBranch(GetRoot());
        }

        private void ScanBranch(OPCItem6000 branch)
        {
            OPCItem6000Collection children;
            BrowseBranch(branch, null, out children);
            foreach (OPCItem6000 child in children)
            {
                if ((bool)child.UserTag)
                    ScanBranch(child);
            }
        }

        /// <summary>The root branch of the namespace (the empty item name), once the server answers.</summary>
        public OPCItem6000 GetRoot()
        {
            if (!IsServerRunning())
                throw new OPCClient6000Exception(EnumOPCClientException.ServerNotAvailable, HostName);
            return new OPCItem6000(string.Empty);
        }

        /// <summary>
        /// Lists the elements below the branch whose names match the filter ('*' and '?' wildcards, null for all).
        /// Each element's ItemUrl is its full item name; its UserTag tells whether it has children.
        /// </summary>
        public void BrowseBranch(OPCItem6000 branch, string filter, out OPCItem6000Collection items)
        {
            items = new OPCItem6000Collection();
            string continuation = null;
            bool more = false;
            do
            {
                BrowseElement[] elements = null;
                OPCError[] errors = null;
                ReplyBase reply = Call(() => Service.Browse("en-US", null, null, branch.ItemUrl, ref continuation, 0, browseFilter.all,
                    filter, null, false, false, true, out elements, out errors, out more));
                CheckReply(reply, errors, branch.ItemUrl);
                if (elements != null)
                {
                    foreach (BrowseElement e in elements)
                        items.Add(new OPCItem6000(e.ItemName) { UserTag = e.HasChildren });
                }
            }
            while (more && !string.IsNullOrEmpty(continuation));
        }

        /// <summary>Writes each item's WriteValue; an item the server refuses raises OPCClient6000Exception.</summary>
        /// <param name="timeout">the device's time for the write in ms; OPC XML-DA carries none, so it is not sent</param>
        public void WriteItemlistSync(OPCItem6000Collection items, string timeout)
        {
            if (items.Count == 0)
                return;
            WriteRequestItemList list = new WriteRequestItemList { Items = new ItemValue[items.Count] };
            for (int i = 0; i < items.Count; i++)
                list.Items[i] = new ItemValue { ItemName = items[i].ItemUrl, ClientItemHandle = i.ToString(), Value = items[i].WriteValue };
            ReplyItemList results = null;
            OPCError[] errors = null;
            ReplyBase reply = Call(() => Service.Write(new RequestOptions { ReturnItemName = true }, list, false, out results, out errors));
            CheckReply(reply, errors, null);
            for (int i = 0; results != null && results.Items != null && i < results.Items.Length; i++)
            {
                ItemValue v = results.Items[i];
                if (v.ResultID == null)
                    continue;
                // The controller knows an unknown item by "ResultId: E_UNKNOWN_ITEM_NAME" (E_UNKNOWNITEMNAME in OPC XML-DA).
                bool unknown = v.ResultID.Name == "E_UNKNOWNITEMNAME";
                throw new OPCClient6000Exception(unknown ? EnumOPCClientException.ItemNotFound : EnumOPCClientException.UnknownError,
                    string.Format("{0}: ResultId: {1}", v.ItemName, unknown ? "E_UNKNOWN_ITEM_NAME" : v.ResultID.Name));
            }
        }

        /// <summary>Writes one device-control item. OPC XML-DA has no password, so the item is written as any other.</summary>
        public void WriteDeviceControlItemSync(OPCItem6000 item, string password)
        {
            OPCItem6000Collection items = new OPCItem6000Collection();
            items.Add(item);
            WriteItemlistSync(items, null);
        }

        private Service Service
        {
            get
            {
                if (m_Service == null)
                    throw new OPCClient6000Exception(EnumOPCClientException.NotSupported, "OPC DA over DCOM is not available: " + HostName);
                return m_Service;
            }
        }

        /// <summary>Runs one call to the server; a server that cannot be reached gives ServerNotAvailable.</summary>
        private ReplyBase Call(Func<ReplyBase> call)
        {
            try
            {
                return call();
            }
            catch (WebException e)
            {
                throw new OPCClient6000Exception(EnumOPCClientException.ServerNotAvailable, HostName + ": " + e.Message);
            }
        }

        private void CheckReply(ReplyBase reply, OPCError[] errors, string itemName)
        {
            if (reply.ServerState != serverState.running)
                throw new OPCClient6000Exception(EnumOPCClientException.ServerNotAvailable, HostName + ": " + reply.ServerState);
            if (errors != null && errors.Length > 0)
                throw new OPCClient6000Exception(itemName != null ? EnumOPCClientException.ItemNotFound : EnumOPCClientException.UnknownError,
                    string.Format("{0}: ResultId: {1} {2}", itemName ?? HostName, errors[0].ID == null ? null : errors[0].ID.Name, errors[0].Text));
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
