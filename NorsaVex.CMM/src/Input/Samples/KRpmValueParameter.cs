/*
 * Holds serializable settings for an RPM measurement; the constructor replaces the default logger
 * with one created under the "RPM" prefix.
 */
namespace NorsaVex.CMM.Input.Samples
{
  #region Imports
  using System.Xml.Serialization;

  using NorsaVex.CMM.Common;
  #endregion

  [XmlInclude(typeof(KRpmValueParameter))]
  public class KRpmValueParameter : KBaseValueParameter
  {
    public double TriggerDelay;
    /// <summary>
    /// Private, so XmlSerializer skips it and it never appears in the serialized form.
    /// </summary>
    private KLogger Logger = KLogger.DefaultLogger;
    public double TriggerMultiplier = 1.0;
    public double TriggerDivider = 1.0;
    public int DeviceUpdateRate = 100;

    public KRpmValueParameter()
    {
      Logger = KLogger.GetLogger((object)this, "RPM");
    }
  }
}
