/*
 * Creates online Xplorer views for spectrum, orbit and vector plots. The spectrum and orbit
 * variants first register an online measurement on the channel's server through
 * CreateOnlineMeasurementForChannel. They then pass the new element to the Xplorer along with the
 * original element. Only the spectrum path also adds the new element to the online detectors.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.GridDataConverters;
using NorsaVex.Compass.Plot.Xplorer;

namespace NorsaVex.Compass.Plot
{
	internal class OnlineXplorerFactory
    {
		public static OnlineSpectrumXplorer CreateOnlineSpectrumXplorer(PlotModel settings, ITreeElement element)
		{
			// Empties any measurements already selected in the settings before the spectrum view
			// is built.
			if (settings.ShowMeasurements.Length > 0)
			{
				settings.ShowMeasurements = new ShowMeasurement[0];
			}
			ITreeElement onlineElement = CreateOnlineMeasurementForChannel(element.PlotKey,NodeType.SpectrumReal);

			// The key's string form identifies the entry; RemoveNodeKeyFromPlot removes it with
			// the same form.
			OnlineDetectors.Instance.AddElementToOnlineDetectors(onlineElement.PlotKey.ToString(), "NODETECTORDEFINED");

			return new OnlineSpectrumXplorer(settings, element, onlineElement);
		}

		public static OnlineOrbitXplorer CreateOnlineOrbitXplorer(PlotModel settings, ITreeElement element)
		{
			ITreeElement onlineElement = CreateOnlineMeasurementForChannel(element.PlotKey,NodeType.OrbitRaw);
			return new OnlineOrbitXplorer(settings, element, onlineElement);
		}

		public static OnlineVectorXplorer CreateOnlineVectorXplorer(PlotModel settings, ITreeElement element)
		{
			// No online measurement is registered for vectors; the Xplorer receives only the
			// original element.
			return new OnlineVectorXplorer(settings, element);
		}

		public static ITreeElement CreateOnlineMeasurementForChannel(NodeKey parentKey, NodeType type)
		{
			// The query asks the parent key's server to register a measurement from the channel,
			// updating it if remote.
			DataCollector.DataCollector.SpecialQuerry.NodeKeyContainerQuery query = new DataCollector.DataCollector.SpecialQuerry.NodeKeyContainerQuery(parentKey, CompassCore.DataCollectorFacade.DataModel.ConnectionQueryType.RegisterMeasurementFromChannel, CompassCore.DataCollectorFacade.DataModel.ServerQueryAction.UpdateIfRemote);
			NodeKey result = DataModelSubsystem.ConnectionService.SendQuery<NodeKey>(parentKey.Server, query);


			// The node key returned by the server, the parent key and the requested node type
			// together become the registered online element.
			return OnlineMeasurementSetup.RegisterOnlineMeasurement(result, parentKey, type);
		}


		private static void RemoveNodeKeyFromPlot(NodeKey plot)
		{
			ViewInfoHelper.RemoveElement(plot);
			OnlineDetectors.Instance.RemoveElementFromDetector(plot.ToString());
		}
	}
}
