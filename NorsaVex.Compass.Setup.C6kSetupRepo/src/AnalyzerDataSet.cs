using DataModel = NorsaVex.Compass.Setup.DataModel;

namespace NorsaVex.Compass.Setup.C6k_SetupReport
{
  /// <summary>
  /// Report data set that keeps only plants and CLCMM elements; every other element type is left
  /// out of the analyzer report.
  /// </summary>
  internal class AnalyzerDataSet : ReportDataSet
  {
    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="startElement"></param>
    public AnalyzerDataSet(DataModel.CLElementBase startElement)
      : base(startElement)
    {
    }

    /// <summary>
    /// Determines whether a specified element qualifies for inclusion in the report
    /// </summary>
    /// <param name="rptElement">RptElement the element to verify</param>
    /// <returns>bool</returns>
    public override bool ElementQualifies(RptElement rptElement)
    {
        DataModel.CLElementBase elem = rptElement.DataElement;
        return (elem is DataModel.CLPlant) || (elem is DataModel.CLCMM);
    }
  } 
} // namespace NorsaVex.Compass.Setup.C6k_SetupReport
