/*
 * Builds a small plant in memory: an OPC server holding rack "Rack 1" with an SM-610-A01 module.
 * It sets alert-high and danger-high limits on the first primary measurement and builds
 * ResourceDataSet by reflection. The element paths of the rows and the limit line are checked. The
 * data set is then bound to the Setup_Report.rst template, rendered and exported to CSV, and the
 * CSV lines are checked for the channel and the limit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using NorsaVex.Compass.Setup.C6k_SetupReport;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.LookupLists;
using NorsaVex.Compass.Setup.XmlTransmitter;
using PerpetuumSoft.Reporting.Components;
using PerpetuumSoft.Reporting.Export.Csv;
using Xunit;

// The resource report of a small plant: its data set as the print menu builds it, rendered through the
// shipped template and exported to CSV.
public class SetupReportTests
{
	static SetupReportTests()
	{
		// Runs once, before any test builds elements.
		CLLookupListProvider.Initialize();
	}

	// Places a parameter (or sizes an element) on its property grid, as the setup's property layout does.
	private static void Place(ILayouts item, int x, int y, int w = 0, int h = 0)
	{
		// InitLayout creates the property layout that the next lines write to.
		item.Layouts.InitLayout(typeof(CLPropertyLayout));
		item.Layouts.PropertyLayout.GridLocation = new Point(x, y);
		// A zero width leaves the grid size untouched, so a parameter is only placed.
		if (w > 0)
			item.Layouts.PropertyLayout.GridSize = new Size(w, h);
	}

	private static CLPlant BuildPlant()
	{
		CLLayoutFileProvider layouts = CLLayoutFileProvider.Instance;
		CLPlant plant = new CLPlant("Plant 1", false);
		new CLDataModel(false).Add(plant);
		CLOPCServer opc = (CLOPCServer)CLXmlSetup.CreateElement(layouts.GetLayoutByType(typeof(XLOPCServer)));
		plant.Add(opc);
		CLVC6000 rack = (CLVC6000)CLXmlSetup.CreateElement(layouts.GetLayoutByType(typeof(XLVC6000)));
		rack.NodeName = "Rack 1";
		opc.Add(rack);
		// The module brings channels 1A and 1B and their measurements, as the expected rows show.
		rack.Add(CLXmlSetup.CreateElement(layouts.GetSMMLayout("SM-610-A01")));
		return plant;
	}

	private static IEnumerable<CLElementBase> Tree(CLElementBase element)
	{
		// Pre-order walk: an element first, then its children's subtrees in list order.
		return new[] { element }.Concat(element.ElementList.OfType<CLElementBase>().SelectMany(Tree));
	}

	[Fact]
	public void ResourceReportListsChannelsMeasurementsAndLimits()
	{
		CLPlant plant = BuildPlant();
		// The first primary measurement in that order is 1 RMS under channel 1A, which is rows[5]
		// below.
		CLPrimaryMeasurement measurement = Tree(plant).OfType<CLPrimaryMeasurement>().First();
		// The measurement is two cells wide and one high, and the limits take cells (0,0) and
		// (1,0) in one row, so the report puts them on one two-value line.
		Place(measurement, 0, 0, 2, 1);
		Place(measurement.ParameterList["AH_LimitValue"], 0, 0);
		Place(measurement.ParameterList["DH_LimitValue"], 1, 0);
		measurement.ParameterList["AH_LimitValue"].Val = "7";
		measurement.ParameterList["DH_LimitValue"].Val = "9";

		var data = (ReportDataSet)Activator.CreateInstance(typeof(ReportDataSet).Assembly.GetType("NorsaVex.Compass.Setup.C6k_SetupReport.ResourceDataSet"), (CLElementBase)plant);
		object dataSet = data.CreateDataSet("Resource report");
		RptElement[] rows = ((RptElementList)dataSet).Cast<RptElement>().ToArray();

		Assert.Equal(new[] { "Plant 1", "OPCServer", "Rack 1", "Rack 1/SMM", "Rack 1/SMM/Channel 1A", "Rack 1/SMM/Channel 1A/1 RMS",
			"Rack 1/SMM/Channel 1B", "Rack 1/SMM/Channel 1B/1 DC" }, rows.Select(r => r.ElementPath));
		RptParameterLine limits = rows[5].Parameters.Lines.Single();
		Assert.Equal(RptParameterFormat.Line2Values, limits.Format);
		Assert.Equal(new[] { "7 mm/s", "9 mm/s" }, new[] { limits.Value1.Value, limits.Value2.Value });

		using (Container container = new Container())
		{
			ReportManager manager = new ReportManager(container);
			FileReportSlot slot = new FileReportSlot(container) { ReportName = "Resource report",
				FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Setup", "Report", "Setup_Report.rst") };
			manager.Reports.AddRange(new ReportSlot[] { slot });
			// The data set is registered under SetupDataSet for the template to find.
			manager.DataSources.Add("SetupDataSet", dataSet);
			string csv = Path.GetTempFileName();
			new CsvExportFilter(container).Export(slot.RenderDocument(), csv);
			string[] lines = File.ReadAllLines(csv);
			File.Delete(csv);

			Assert.Contains("Channel,Rack 1/SMM/Channel 1A,True,SM-610-A01,", lines);
			// This is the RMS row, with an empty second field and the danger value 9 mm/s in the
			// third.
			Assert.Contains("Rack 1/SMM/Channel 1A/1 RMS,,9 mm/s", lines);
		}
	}
}
