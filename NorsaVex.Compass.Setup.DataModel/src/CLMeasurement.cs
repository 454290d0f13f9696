/*
 * Models a measurement element with a generated node name, a Visible flag that takes part in
 * change tracking, and a MeasurementFlags query that derives limit flags from the AlarmType lookup
 * parameter.
 */
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
   [CLXmlNodeName(CLXmlNodeNames.Measurement)]
   public class CLMeasurement : CLElementBase
   {
      public override string GetXmlName()
      {
         return CLXmlNodeNames.Measurement;
      }

      public override bool HasGeneratedNodeName()
      {
         return true;
      }

      /// <summary>
      /// Only the five limit flags in the case list are answered, and any other request returns
      /// false. The AlarmType lookup id is mapped to a set of flags, and the result is true when
      /// every bit of the requested flags is in that set. For "DualLimits" the LimitType_High
      /// lookup adds the lower or upper single flag, so with "High" a request for LimitsUpperSingle
      /// returns true. A missing AlarmType parameter leaves only LimitsUnknown in the set.
      /// </summary>
      public virtual bool MeasurementFlags(EMeasurementFlags flags)
      {         
         switch (flags)
         {
         case EMeasurementFlags.LimitsUpperSingle:
         case EMeasurementFlags.LimitsUpperDouble:
         case EMeasurementFlags.LimitsLowerSingle:
         case EMeasurementFlags.LimitsOcto:
         case EMeasurementFlags.LimitsDual:
            {
               EMeasurementFlags limits = EMeasurementFlags.LimitsUnknown;
               var al = ParameterList[EMeasurementParameterNames.AlarmType] as CLLookupParameter;
               if (al != null)
               {
                  switch (al.LookupId)
                  {
                  case "noLimits":
                     limits |= EMeasurementFlags.LimitsUnknown; break;
                  case "UpperLimits":
                     limits |= EMeasurementFlags.LimitsUpperSingle; break;                  
                  case "LowerLimits":
                     limits |= EMeasurementFlags.LimitsLowerSingle; break;
                  case "BothLimits":
                     limits |= EMeasurementFlags.LimitsBothSingle; break;
                  case "DualLimits":
                     limits |= EMeasurementFlags.LimitsDual;
                     var limitType = ParameterList[EMeasurementParameterNames.LimitType_High] as CLLookupParameter;
                     if (limitType != null)
                     {
                        switch (limitType.LookupId)
                        {
                        case "Low":
                           limits |= EMeasurementFlags.LimitsLowerSingle; break;
                        case "High":
                           limits |= EMeasurementFlags.LimitsUpperSingle; break;
                        }
                     }
                     break;
                  case "OctoLimits":
                     limits |= EMeasurementFlags.LimitsOcto; break;
                  default:
                     limits |= EMeasurementFlags.LimitsUnknown; break;
                  }
               }
               return ((flags & limits) == flags);
            }
         }
         return false;
      }



      [CLParameterName(CLParameterNames.Visible)]
      public virtual bool Visible
      {
         get { return _Visible; }
         // Only a real change marks the element modified, records the Visible parameter and raises
         // OnChanged.
         set
         {
            if (_Visible != value)
            {
               _Visible = value;
               _ModifiedFlag = true;
               CLParameterNameAttribute.SetParameterOf(this, CLParameterNames.Visible);
               OnChanged();
            }
         }
      }
      protected bool _Visible = true;

      public virtual EMeasurementKind MeasurementKind
      {
         get { return EMeasurementKind.None; }
      }
   }
}
