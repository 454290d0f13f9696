/*
 * Common handler for channel elements. Its factory chooses the vibration handler for axial and
 * radial measurement channels and the binary handler for binary channels. It returns null for
 * other channel types and for non-channel elements. It also copies the machine and channel names
 * between an AuxiliaryChannel XML object and the channel's parameters, as raw OPC strings.
 */
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
    public class CLVimChannelHandler : CLVimBaseHandler
    {
        public CLVimChannelHandler(CLElementBase element) : base(element) { }

        /// <summary>
        /// This hides the base CreateHandler rather than overriding it. The base factory calls it
        /// explicitly for CLChannel elements.
        /// </summary>
        public new static CLVimBaseHandler CreateHandler(CLElementBase element)
        {
            if (element is CLChannel)
            {
                if ((element as CLChannel).ChannelType == XmlTransmitter.EChannelType.axialMeasurement ||
                   (element as CLChannel).ChannelType == XmlTransmitter.EChannelType.radialMeasurement)
                {
                    return new CLVimVibrationChannelHandler(element);
                }
                else if ((element as CLChannel).ChannelType == XmlTransmitter.EChannelType.binary)
                {
                    return new CLVimBinaryChannelHandler(element);
                }
            }
            return null;
        }

        public override void ReadXmlElement(AuxiliaryChannel xml)
        {
            SetParameterString(xml.machineName, EChannelParameterNames.MACHINE_NAME);
            SetParameterString(xml.channelName, EChannelParameterNames.CHANNELNAME);
        }
        public override void WriteXmlElement(AuxiliaryChannel xml)
        {
            // A missing parameter writes an empty string rather than null.
            xml.machineName = GetParameterString(EChannelParameterNames.MACHINE_NAME, "");
            xml.channelName = GetParameterString(EChannelParameterNames.CHANNELNAME, "");
        }
    }
}
