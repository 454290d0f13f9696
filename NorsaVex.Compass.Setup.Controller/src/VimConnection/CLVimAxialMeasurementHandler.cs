/*
 * Copies axial vibration measurement settings between the wrapped model element and the XML
 * transmitter objects. Each Read overload stores XML values into the element's parameters through
 * the base class setters. Each Write overload fills the XML object from the same parameters. The
 * auxiliary vibration channel pair hands its limits sub-object to the inherited Limits overloads
 * before handling its own fields.
 */
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
   public class CLVimAxialMeasurementHandler : CLVimMeasurementHandler
   {
      public CLVimAxialMeasurementHandler(CLElementBase element) : base(element) { }

      public override void ReadXmlElement(Measurement xml)
      {
        SetParameterDouble(xml.measuringTime,EMeasurementParameterNames.MEASUREMENTTIME);      
      }
      public override void WriteXmlElement(Measurement xml)
      {
        xml.measuringTime = GetParameterDouble(EMeasurementParameterNames.MEASUREMENTTIME);
      }

      public override void ReadXmlElement(AuxiliaryVibrationChannel xml)
      {
        // The limits are read first through the inherited Limits overload; the remaining fields
        // are plain doubles stored as invariant-culture strings.
        ReadXmlElement(xml.limits);
        SetParameterDouble(xml.reference,EMeasurementParameterNames.REFERENCE);
        SetParameterDouble(xml.deadband,EMeasurementParameterNames.DEADBAND);
        SetParameterDouble(xml.updateRate,EPrimaryMeasurementParameterNames.UPDATERATE);
      }
      public override void WriteXmlElement(AuxiliaryVibrationChannel xml)
      {
        // A new Limits object is assigned and then filled, so any limits already on the XML object
        // are replaced. The detector is written as rms whatever the element's parameters say.
        WriteXmlElement(xml.limits = new Limits());
        xml.detector = Detector.rms;
        xml.reference = GetParameterDouble(EMeasurementParameterNames.REFERENCE);
        xml.deadband = GetParameterDouble(EMeasurementParameterNames.DEADBAND);
        xml.updateRate = GetParameterDouble(EPrimaryMeasurementParameterNames.UPDATERATE);
      }

      public override void ReadXmlElement(Unit xml)
      {
        // The offset is read only when a linear block is present, but the unit name is always
        // read, even when the text is null.
        if (xml.linear != null)
        {
          SetParameterDouble(xml.linear.offset, EPrimaryMeasurementParameterNames.OFFSET);
        }
        SetParameterUIString(xml.text, EMeasurementParameterNames.NAME);
      }
      public override void WriteXmlElement(Unit xml)
      {
        // If the owner isn't a CLChannel, channel is null, so the NAME lookup below falls back to
        // "mV". GetUIUnitScaling("mV") then takes its default branch and returns 1.0.
        CLChannel channel = _Element.Owner as CLChannel;

        xml.linear = new Linear();

        xml.linear.offset = GetParameterDouble(EPrimaryMeasurementParameterNames.OFFSET);
        // The scaling is derived from the owner channel's stored NAME, not from this element's.
        // For example, "mm" gives 1000.0.
        xml.linear.scaling = GetUIUnitScaling(GetParameterString(channel, EMeasurementParameterNames.NAME, "mV"));
        xml.text = GetParameterUIString(EMeasurementParameterNames.NAME);
      }
   }
}
