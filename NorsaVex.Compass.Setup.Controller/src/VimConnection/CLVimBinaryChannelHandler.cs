/*
 * Maps a binary channel's XML settings onto the channel element and its first child, which must be
 * a primary measurement. Enable is kept on the channel, while active state and delay are kept on
 * the measurement. The active-state flag is inverted and the delay is divided or multiplied by
 * 1000 when crossing between the two sides. The auxiliary binary channel overloads forward to the
 * AuxiliaryChannel handling inherited from CLVimChannelHandler.
 */
using NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
    public class CLVimBinaryChannelHandler : CLVimChannelHandler
    {
        protected CLPrimaryMeasurement Measurement;

        public CLVimBinaryChannelHandler(CLElementBase element) : base(element) {}

        public override void ReadXmlElement(Binary xml)
        {
            // If the first child isn't a CLPrimaryMeasurement, the method returns early and
            // nothing is read, not even the channel enable flag.
            var measurement = _Element.ElementList[0] as CLPrimaryMeasurement;
            if (measurement == null) return;

            SetParameterBool(xml.enable, EChannelParameterNames.CHANNEL_ENABLE);
            // The flag is inverted: activeStateLow true stores ACTIVESTATE false.
            SetParameterBool(measurement, !xml.activeStateLow, EPrimaryMeasurementParameterNames.ACTIVESTATE);
            // The XML delay string is divided by 1000 before storing. For example, "250" is stored
            // as 0.25.
            var delay = System.Convert.ToDouble(xml.delay)/1000.0;
            SetParameterDouble(measurement, delay, EPrimaryMeasurementParameterNames.DELAY);

        }

        public override void WriteXmlElement(Binary xml)
        {
            var measurement = _Element.ElementList[0] as CLPrimaryMeasurement;
            if (measurement == null) return;

            xml.enable = GetParameterBool(EChannelParameterNames.CHANNEL_ENABLE);
            xml.activeStateLow = !GetParameterBool(measurement, EPrimaryMeasurementParameterNames.ACTIVESTATE);
            var delay = GetParameterDouble(measurement, EPrimaryMeasurementParameterNames.DELAY);
            // This reverses the read step: 0.25 becomes 250 and is written as "250".
            // Convert.ToInt32 rounds to the nearest integer, so any fraction of a unit is lost.
            xml.delay = (System.Convert.ToInt32(delay*1000.0)).ToString();
        }

        public override void ReadXmlElement(AuxiliaryBinaryChannel xml)
        {
            // Casting to AuxiliaryChannel selects that overload, from CLVimChannelHandler, instead
            // of calling this method again.
            ReadXmlElement(xml as AuxiliaryChannel);
        }
        public override void WriteXmlElement(AuxiliaryBinaryChannel xml)
        {
            WriteXmlElement(xml as AuxiliaryChannel);
        }
    }
}
