// Stand-in for NorsaVex.Common.NetworkDiscovery: discovery of VIM devices on the LAN, which cannot be had
// (no devices, no protocol specification). No device answers: a discovery finds nothing.
using System;
using System.Collections.Generic;

namespace NorsaVex.Common.NetworkDiscovery
{
    /// <summary>The network identity of one device.</summary>
    public class DeviceDescriptor
    {
        public string IPAddress { get; set; }
        public string Netmask { get; set; }
        public string Gateway { get; set; }
        public string EquipmentId { get; set; }
        public string MACAddress { get; set; }
    }

    public class DeviceDiscovery
    {
        /// <summary>Raised for each device that answers a discovery.</summary>
        public event EventHandler<DeviceDescriptor> OnDeviceResponse;

        public void DiscoverDevices() { }

        public void ChangeNetworkConfiguration(List<DeviceDescriptor> devices) { }

        public void StopOperation() { }
    }
}
