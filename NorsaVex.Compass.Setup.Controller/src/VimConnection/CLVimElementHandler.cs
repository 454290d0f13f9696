/*
 * Maps a CLVim element and its channels to and from the Setup XML model: reading copies XML values
 * into the element's parameters, and writing builds fresh XML objects from them. The constructor
 * sorts each CLChannel child into a binary or a vibration handler list, keeping ElementList order.
 * The Circuit and Auxiliary methods then pair the i-th handler of each list with the i-th entry of
 * the matching XML array. ReadXmlElement(Setup) and WriteXmlElement(Setup) are the entry points:
 * they first set channel types on the vibration handlers, then walk the sections in a fixed order,
 * each section delegating to the overload for its child type.
 */
using System.Collections.Generic;
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
    public class CLVimElementHandler : CLVimBaseHandler
    {
        /// <summary>
        /// Handlers for channels that are not binary, in ElementList order; index i here matches
        /// strand[i] and vibrationChannel[i] in the XML.
        /// </summary>
        protected List<CLVimBaseHandler> VibrationChannelHandlers = new List<CLVimBaseHandler>();
        /// <summary>
        /// Binary channel handlers in ElementList order; index i here matches binary[i] and
        /// binaryChannel[i] in the XML.
        /// </summary>
        protected List<CLVimBaseHandler> BinaryChannelHandlers = new List<CLVimBaseHandler>();

        /// <summary>
        /// When the element is not a CLVim, both lists stay empty, so every per-channel loop in
        /// this class then does nothing.
        /// </summary>
        public CLVimElementHandler(CLElementBase element)
            : base(element)
        {
            if (_Element is CLVim)
            {
                foreach (CLElementBase channel in _Element.ElementList)
                {
                    // Children that are not CLChannel are skipped and get no handler.
                    if (channel is CLChannel)
                    {
                        CLVimBaseHandler channelHandler = CLVimChannelHandler.CreateHandler(channel);
                        // Classification goes by the type of the handler returned, not by the
                        // channel: any result other than a CLVimBinaryChannelHandler lands in the
                        // vibration list, where later code casts it to
                        // CLVimVibrationChannelHandler.
                        if (channelHandler is CLVimBinaryChannelHandler)
                            BinaryChannelHandlers.Add(channelHandler);
                        else
                            VibrationChannelHandlers.Add(channelHandler);
                    }
                }
            }
        }

        /// <summary>
        /// Callers get null for any element that is not a CLVim.
        /// </summary>
        public static CLVimBaseHandler CreateHandler(CLElementBase element)
        {
            if (element is CLVim)
                return new CLVimElementHandler(element);

            return null;
        }

        // 
        // Setup
        //

        public override void ReadXmlElement(Setup xml)
        {
            // Set channel types for auxiliary channels
            SetChannelTypes(xml.auxiliary);
            // Device
            ReadXmlElement(xml.device);
            // SignalProcessing
            ReadXmlElement(xml.signalProcessing);
            // Auxiliary
            ReadXmlElement(xml.auxiliary);
            // Network
            ReadXmlElement(xml.network);
            // NetworkTimeProtocol
            ReadXmlElement(xml.networkTimeProtocol);
            // WebServer
            ReadXmlElement(xml.webServer);
            // SecureShell
            ReadXmlElement(xml.secureShell);
            // AutoDiscovery
            ReadXmlElement(xml.autoDiscovery);
        }

        /// <summary>
        /// Replaces xml.device, signalProcessing, auxiliary and networkTimeProtocol with new
        /// objects and fills them; network, webServer, secureShell and autoDiscovery are read by
        /// the Setup read overload but are left untouched here. Channel types are set from the
        /// element's own state first, before the circuit and auxiliary channels are written.
        /// </summary>
        public override void WriteXmlElement(Setup xml)
        {
            // Set channel types for auxiliary channels
            SetChannelTypes();
            // Device
            WriteXmlElement(xml.device = new Device());
            // SignalProcessing
            WriteXmlElement(xml.signalProcessing = new SignalProcessing());
            // Auxiliary
            WriteXmlElement(xml.auxiliary = new Auxiliary());
            // NetworkTimeProtocol
            WriteXmlElement(xml.networkTimeProtocol = new NetworkTimeProtocol());
        }

        /// <summary>
        /// Each field is passed to SetParameterString with its EVimParameterNames key, as given,
        /// with no checking here.
        /// </summary>
        public override void ReadXmlElement(Device xml)
        {
            // EquipmentID
            SetParameterString(xml.equipmentID, EVimParameterNames.EquipmentID);
            // MacAddress
            SetParameterString(xml.macAddress, EVimParameterNames.MacAddress);
            // FirmwareVersion
            SetParameterString(xml.firmwareVersion, EVimParameterNames.FirmwareVersion);
            // HardwareRevision
            SetParameterString(xml.hardwareRevision, EVimParameterNames.HardwareRevision);
            // MaterialNumber
            SetParameterString(xml.materialNumber, EVimParameterNames.MaterialNumber);
            // SerialNumber
            SetParameterString(xml.serialNumber, EVimParameterNames.SerialNumber);
        }

        /// <summary>
        /// Each field comes from GetParameterString with "" passed as the fallback argument.
        /// </summary>
        public override void WriteXmlElement(Device xml)
        {
            // EquipmentID
            xml.equipmentID = GetParameterString(EVimParameterNames.EquipmentID, "");
            // MacAddress
            xml.macAddress = GetParameterString(EVimParameterNames.MacAddress, "");
            // FirmwareVersion
            xml.firmwareVersion = GetParameterString(EVimParameterNames.FirmwareVersion, "");
            // HardwareRevision
            xml.hardwareRevision = GetParameterString(EVimParameterNames.HardwareRevision, "");
            // MaterialNumber
            xml.materialNumber = GetParameterString(EVimParameterNames.MaterialNumber, "");
            // SerialNumber
            xml.serialNumber = GetParameterString(EVimParameterNames.SerialNumber, "");
        }

        /// <summary>
        /// Passes each child to its overload as it stands; nothing is null-checked at this level.
        /// </summary>
        public override void ReadXmlElement(SignalProcessing xml)
        {
            // SetupVersion
            ReadXmlElement(xml.setupVersion);
            // Circuit
            ReadXmlElement(xml.circuit);
            // Streaming
            ReadXmlElement(xml.streaming);
        }

        /// <summary>
        /// Each child is created fresh, so anything already held in those members is replaced.
        /// </summary>
        public override void WriteXmlElement(SignalProcessing xml)
        {
            // SetupVersion
            WriteXmlElement(xml.setupVersion = new SetupVersion());
            // Circuit
            WriteXmlElement(xml.circuit = new Circuit());
            // Streaming
            WriteXmlElement(xml.streaming = new Streaming());
        }

        public override void ReadXmlElement(SetupVersion xml)
        {
            // Major
            SetParameterInt(xml.value, EVimParameterNames.SetupVersion);
        }

        /// <summary>
        /// The setup version is stored as an int, with 0 passed as the fallback.
        /// </summary>
        public override void WriteXmlElement(SetupVersion xml)
        {
            // Major
            xml.value = GetParameterInt(EVimParameterNames.SetupVersion, 0);
        }

        /// <summary>
        /// Pairs the i-th vibration handler with strand[i] and the i-th binary handler with
        /// binary[i]. Each array must hold at least as many entries as there are handlers, or an
        /// IndexOutOfRangeException is thrown, and extra entries are ignored: with three vibration
        /// handlers and a strand array of four, strand[3] is never read.
        /// </summary>
        public override void ReadXmlElement(Circuit xml)
        {
            // Strand
            for (var index = 0; index < VibrationChannelHandlers.Count; index++)
                ((VibrationChannelHandlers[index] as CLVimVibrationChannelHandler)).ReadXmlElement(xml.strand[index]);

            // Binary
            for (var index = 0; index < BinaryChannelHandlers.Count; index++)
                (BinaryChannelHandlers[index] as CLVimBinaryChannelHandler).ReadXmlElement(xml.binary[index]);
        }

        /// <summary>
        /// Sizes both arrays to the handler counts, so a CLVim with two vibration channels and one
        /// binary channel writes a strand array of length 2 and a binary array of length 1.
        /// </summary>
        public override void WriteXmlElement(Circuit xml)
        {
            // Strand
            xml.strand = new Strand[VibrationChannelHandlers.Count];
            // Each Strand is created, stored in the array and handed to its handler in one
            // expression.
            for (var index = 0; index < VibrationChannelHandlers.Count; index++)
                ((VibrationChannelHandlers[index] as CLVimVibrationChannelHandler)).WriteXmlElement(xml.strand[index] = new Strand());

            // Binary
            xml.binary = new Binary[BinaryChannelHandlers.Count];
            for (var index = 0; index < BinaryChannelHandlers.Count; index++)
                (BinaryChannelHandlers[index] as CLVimBinaryChannelHandler).WriteXmlElement(xml.binary[index] = new Binary());
        }

        /// <summary>
        /// Only the port is read; the enable flag in the XML is not stored.
        /// </summary>
        public override void ReadXmlElement(Streaming xml)
        {
            // XmlTransmitter
            SetParameterInt(xml.streamingPort, EVimParameterNames.StreamingPort);
        }

        /// <summary>
        /// Streaming is always written as enabled, whatever the element holds, and the port is
        /// written with 0 as fallback.
        /// </summary>
        public override void WriteXmlElement(Streaming xml)
        {
            // XmlTransmitter
            xml.enable = true;
            xml.streamingPort = GetParameterInt(EVimParameterNames.StreamingPort, 0);
        }

        /// <summary>
        /// Reads the device block, then the vibration and binary channel arrays, using the same
        /// index pairing and length rule as Circuit.
        /// </summary>
        public override void ReadXmlElement(Auxiliary xml)
        {
            // Device
            ReadXmlElement(xml.device);
            // VibrationChannel
            for (int index = 0; index < VibrationChannelHandlers.Count; index++)
                ((CLVimVibrationChannelHandler)VibrationChannelHandlers[index]).ReadXmlElement(xml.vibrationChannel[index]);

            // BinaryChannel
            for (int index = 0; index < BinaryChannelHandlers.Count; index++)
                ((CLVimBinaryChannelHandler)BinaryChannelHandlers[index]).ReadXmlElement(xml.binaryChannel[index]);
        }

        /// <summary>
        /// Array lengths equal the handler counts, and every entry is a new object filled by its
        /// handler.
        /// </summary>
        public override void WriteXmlElement(Auxiliary xml)
        {
            // Device
            WriteXmlElement(xml.device = new AuxiliaryDevice());
            // VibrationChannel
            xml.vibrationChannel = new AuxiliaryVibrationChannel[VibrationChannelHandlers.Count];
            for (var index = 0; index < VibrationChannelHandlers.Count; index++)
                ((CLVimVibrationChannelHandler)VibrationChannelHandlers[index]).WriteXmlElement(xml.vibrationChannel[index] = new AuxiliaryVibrationChannel());

            // BinaryChannel
            xml.binaryChannel = new AuxiliaryBinaryChannel[BinaryChannelHandlers.Count];
            for (var index = 0; index < BinaryChannelHandlers.Count; index++)
                ((CLVimBinaryChannelHandler)BinaryChannelHandlers[index]).WriteXmlElement(xml.binaryChannel[index] = new AuxiliaryBinaryChannel());
        }

        /// <summary>
        /// The device name from the XML is stored in the Name parameter.
        /// </summary>
        public override void ReadXmlElement(AuxiliaryDevice xml)
        {
            // Bag
            ReadProperties(xml.bag);
            // Name
            SetParameterString(xml.name, EVimParameterNames.Name);
        }

        /// <summary>
        /// The written name is the element's NodeName, not the Name parameter that the read side
        /// sets. The bag comes from WriteProperties, which always returns an empty array.
        /// </summary>
        public override void WriteXmlElement(AuxiliaryDevice xml)
        {
            // Bag
            xml.bag = WriteProperties();
            // Name
            xml.name = _Element.NodeName;
        }

        /// <summary>
        /// The three strings are stored as they appear, without being parsed as addresses.
        /// </summary>
        public override void ReadXmlElement(Network xml)
        {
            // IpAddress
            SetParameterString(xml.ipAddress, EVimParameterNames.IpAdress);
            // Netmask
            SetParameterString(xml.netmask, EVimParameterNames.Netmask);
            // Gateway
            SetParameterString(xml.gateway, EVimParameterNames.Gateway);
        }

        public override void WriteXmlElement(Network xml)
        {
            // IpAddress
            xml.ipAddress = GetParameterString(EVimParameterNames.IpAdress, "");
            // Netmask
            xml.netmask = GetParameterString(EVimParameterNames.Netmask, "");
            // Gateway
            xml.gateway = GetParameterString(EVimParameterNames.Gateway, "");
        }

        /// <summary>
        /// The enable flag and the three server strings are stored independently, so servers are
        /// kept even when enable is false.
        /// </summary>
        public override void ReadXmlElement(NetworkTimeProtocol xml)
        {
            // Enable
            SetParameterBool(xml.enable, EVimParameterNames.NetworkTimeProtocolEnable);
            // Server1
            SetParameterString(xml.server1, EVimParameterNames.NetworkTimeProtocolServerAddress1);
            // Server2
            SetParameterString(xml.server2, EVimParameterNames.NetworkTimeProtocolServerAddress2);
            // Server3
            SetParameterString(xml.server3, EVimParameterNames.NetworkTimeProtocolServerAddress3);
        }

        /// <summary>
        /// Fallbacks are false for enable and "" for each server.
        /// </summary>
        public override void WriteXmlElement(NetworkTimeProtocol xml)
        {
            // Enable
            xml.enable = GetParameterBool(EVimParameterNames.NetworkTimeProtocolEnable, false);
            // Server1
            xml.server1 = GetParameterString(EVimParameterNames.NetworkTimeProtocolServerAddress1, "");
            // Server2
            xml.server2 = GetParameterString(EVimParameterNames.NetworkTimeProtocolServerAddress2, "");
            // Server3
            xml.server3 = GetParameterString(EVimParameterNames.NetworkTimeProtocolServerAddress3, "");
        }

        public override void ReadXmlElement(WebServer xml)
        {
            // WebPort
            SetParameterInt(xml.webPort, EVimParameterNames.WebPort);
            // HttpsPort
            SetParameterInt(xml.httpsPort, EVimParameterNames.HttpsPort);
        }

        /// <summary>
        /// Both ports are ints with 0 as fallback.
        /// </summary>
        public override void WriteXmlElement(WebServer xml)
        {
            // WebPort
            xml.webPort = GetParameterInt(EVimParameterNames.WebPort, 0);
            // HttpsPort
            xml.httpsPort = GetParameterInt(EVimParameterNames.HttpsPort, 0);
        }

        /// <summary>
        /// Enable and port are stored independently of each other.
        /// </summary>
        public override void ReadXmlElement(SecureShell xml)
        {
            // Enable
            SetParameterBool(xml.enable, EVimParameterNames.SecureShellEnable);
            // Port
            SetParameterInt(xml.port, EVimParameterNames.SecureShellPort);
        }

        public override void WriteXmlElement(SecureShell xml)
        {
            // Enable
            xml.enable = GetParameterBool(EVimParameterNames.SecureShellEnable, false);
            // Port
            xml.port = GetParameterInt(EVimParameterNames.SecureShellPort, 0);
        }

        /// <summary>
        /// The XML autoDiscovery enable flag maps onto the AutoDetectEnable parameter.
        /// </summary>
        public override void ReadXmlElement(AutoDiscovery xml)
        {
            // Enable
            SetParameterBool(xml.enable, EVimParameterNames.AutoDetectEnable);
        }

        public override void WriteXmlElement(AutoDiscovery xml)
        {
            // Enable
            xml.enable = GetParameterBool(EVimParameterNames.AutoDetectEnable, false);
        }

        // 
        // Utility
        //

        public void SetChannelTypes(Auxiliary xml)
        {
            // Feeds each vibration handler the channelType and sensor.type of
            // vibrationChannel[index]; binary handlers get no type. The array needs at least as
            // many entries as there are handlers, and a missing sensor throws
            // NullReferenceException.
            for (var index = 0; index < VibrationChannelHandlers.Count; index++)
                ((CLVimVibrationChannelHandler)VibrationChannelHandlers[index]).SetChannelType(xml.vibrationChannel[index].channelType, xml.vibrationChannel[index].sensor.type);
        }

        public void SetChannelTypes()
        {
            // Each vibration handler sets its type from its own state; this overload is used
            // before writing, when no XML is at hand.
            for (var index = 0; index < VibrationChannelHandlers.Count; index++)
                ((CLVimVibrationChannelHandler)VibrationChannelHandlers[index]).SetChannelType();
        }

        private void ReadProperties(Property[] xml)
        {
            var bag = new CLVimPropertyBag(xml);
        }

        /// <summary>
        /// The bag is new and empty, so this returns an empty array.
        /// </summary>
        private Property[] WriteProperties()
        {
            var bag = new CLVimPropertyBag();
            return bag.WriteProperties();
        }
    }
}
