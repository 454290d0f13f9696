/*
 * Declares serializable measurement parameter sets: one family bounded by frequency limits and one
 * bounded by order limits, each with averaging and trigger settings, plus derived types that add a
 * time-sample count. The XmlInclude attributes let XmlSerializer recognise the derived types when
 * a base-typed member holds them.
 */
namespace NorsaVex.CMM.Input.Samples
{
  using NorsaVex.CMM.Common;

  using System;
  using System.Xml.Serialization;

  [XmlInclude(typeof(KTfAbsValueParameter))]
  [XmlInclude(typeof(KDutAbsValueParameter))]
  public class KDutTfAbsValueParameter : KBaseValueParameter
  {
    public int NumberOfAverages;
    public double TimeSpan;
    public bool TriggeredAverage;
    public double TriggerDelay;

    public double LowerLimitingFrequency;
    
    public double UpperLimitingFrequency;

    /// <summary>
    /// Both start at 1.0 instead of 0, so XML that omits these elements leaves them at 1.0.
    /// </summary>
    public double TriggerMultiplier = 1.0;
    public double TriggerDivider = 1.0;
  }

  [XmlInclude(typeof(KTfTrkValueParameter))]
  [XmlInclude(typeof(KDutTrkValueParameter))]
  public class KDutTfTrkValueParameter : KBaseValueParameter
  {
    public int NumberOfAverages;
    public double TimeSpan;
    public bool TriggeredAverage;
    public double TriggerDelay;

    /// <summary>
    /// The XML element names differ from the field names, so a field can be renamed freely, but
    /// changing these names breaks existing files.
    /// </summary>
    [XmlElement("LowerLimitingOrder")]
    public double LowerLimitOrder;

    [XmlElement("UpperLimitingOrder")]
    public double UpperLimitOrder;

    public double TriggerMultiplier = 1.0;
    public double TriggerDivider = 1.0;
  }

  public class KDutAbsValueParameter : KDutTfAbsValueParameter
  {
    public EDutNumberOfTimesamples NumberOfTimesamples;
  }

  [XmlInclude(typeof(KDutTfAbsValueParameter))]
  [XmlInclude(typeof(KDutTfTrkValueParameter))]
  public class KDutTrkValueParameter : KDutTfTrkValueParameter
  {
    public EDutNumberOfTimesamples NumberOfTimesamples;
  }
}
