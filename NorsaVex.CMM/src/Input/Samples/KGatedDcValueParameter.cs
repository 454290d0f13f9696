/*
 * Holds the serializable settings for a gated DC measurement: trigger delay and scaling, detector
 * type, and an averaging time that defaults to 1000.
 */
namespace NorsaVex.CMM.Input.Samples
{
  using NorsaVex.CMM.Common;

  using System.Xml.Serialization;
  [XmlInclude(typeof(KGatedDcValueParameter))]
  public class KGatedDcValueParameter : KBaseValueParameter
  {
    public double TriggerDelay;
    public EDetectorType DetectorType;
    public double TriggerMultiplier = 1.0;
    public double TriggerDivider = 1.0;
    public int AveragingTime = 1000;
  }
}
