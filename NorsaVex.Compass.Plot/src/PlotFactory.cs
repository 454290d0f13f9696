/*
 * Builds plot windows (PlotXplorer objects) for a tree element. GetMenuStrings asks
 * GetAvailablePlotTypes which view kinds fit the element and turns each into localized text
 * through getMenuString. GetPlotObjectByMenu maps a chosen text back to a kind by comparing it
 * with the same text-repository keys, then the private enum overload stamps PlotMode and sometimes
 * VsMode on the model before constructing the xplorer. The public GetPlotObject rebuilds a xplorer
 * from a model whose PlotMode is already set, and GetDefaultPlotObject picks a kind from
 * measurement-type flags. Filtered orbit texts are machine-state names that are resolved against
 * the element's children.
 */
using System;
using System.Collections;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Xplorer;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.GridDataConverters;
using MachineState = NorsaVex.Compass.DataModel.MachineState;
using NodeType = NorsaVex.Compass.CommonDataModel.NodeType;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Create Plot window
    /// </summary>
    public class PlotFactory
    {
        /// <summary>
        /// View kinds offered in menus. Member names matter: getMenuString builds the text key from
        /// ToString(), while GetPlotObjectByMenu compares against literal keys with the same names,
        /// so renaming a member makes its menu text stop matching.
        /// </summary>
        private enum XplorerType
        {
            ScalarXplorer = 0,
            SpectrumXplorer = 1,
            OrbitXplorer = 2,
            VectorXplorer = 3,
            EGTXplorer = 4,
            ShaftCenterlineXplorer = 5,
            XYScalarXplorer = 6,
            ScalarVsScalarXplorer = 7,
            PVXplorer = 8,
            OrbitOnlineXplorer = 9,
            VectorOnlineXplorer = 10,
            SpectrumOnlineXplorer = 11,
            FilteredOrbitXplorer = 12,
            /// <summary>
            /// Placeholder with no xplorer behind it: getMenuString gives it a fixed text, and the
            /// enum overload of GetPlotObject returns null for it.
            /// </summary>
            loading = 13,
            AirGapXplorer = 14,
            ProfileXplorer = 15,
            /// <summary>
            /// Members without an explicit value continue from the previous one, so BladeTipXplorer
            /// is 16, MagneticFluxXplorer 17 and TempProfileXplorer 18.
            /// </summary>
            BladeTipXplorer,
            MagneticFluxXplorer,
            TempProfileXplorer,
        };

        /// <summary>
        /// Menutexts
        /// </summary>
        /// <param name="treeElement"></param>
        /// <returns></returns>
        public static String[] GetMenuStrings(ITreeElement treeElement)
        {
            // Texts are collected in the order GetAvailablePlotTypes lists the kinds, and
            // ToArray(typeof(string)) turns them into a typed string array.
            ArrayList menuStrings = new ArrayList();
            // GetAvailablePlotTypes returns an array on every path, ending in a ScalarXplorer
            // fallback, so the result always holds at least one text.
            foreach (XplorerType pt in GetAvailablePlotTypes(treeElement))
            {
                menuStrings.Add(getMenuString(pt));
            }
            return (string[])menuStrings.ToArray(typeof(string));
        }
        
        /// <summary>
        /// Create xplorer from menutext
        /// </summary>
        /// <param name="menuText"></param>
        /// <param name="treeElement"></param>
        /// <returns></returns>
        public static PlotXplorer GetPlotObjectByMenu(String menuText, ITreeElement treeElement)
        {
            // Each branch fetches the localized text at call time and compares it by value; the
            // first match wins, so if two keys localize to the same string the earlier branch
            // takes it. Every branch starts from a fresh PlotModel.
            if (menuText ==
                TextRepository.Instance.GetText("ScalarXplorer.CreateViewObject.Text"))
            {
                return GetPlotObject(
                    XplorerType.ScalarXplorer,
                    new PlotModel(),
                    treeElement);
            }

            if (menuText ==
                TextRepository.Instance.GetText("SpectrumXplorer.CreateViewObject.Text"))
            {
                return GetPlotObject(
                    XplorerType.SpectrumXplorer,
                    new PlotModel(),
                    treeElement);
            }

            if (menuText ==
                TextRepository.Instance.GetText("OrbitXplorer.CreateViewObject.Text"))
            {
                return GetPlotObject(
                    XplorerType.OrbitXplorer,
                    new PlotModel(),
                    treeElement);
            }
            if (menuText ==
                TextRepository.Instance.GetText("PVXplorer.CreateViewObject.Text"))
            {
                return GetPlotObject(
                    XplorerType.PVXplorer,
                    new PlotModel(),
                    treeElement);
            }

            if (menuText ==
                TextRepository.Instance.GetText("VectorXplorer.CreateViewObject.Text"))
            {
                return GetPlotObject(
                    XplorerType.VectorXplorer,
                    new PlotModel(),
                    treeElement);
            }
            if ( menuText ==
                TextRepository.Instance.GetText("EGTXplorer.CreateViewObject.Text"))
            {
                return GetPlotObject(
                    XplorerType.EGTXplorer,
                    new PlotModel(),
                    treeElement);
            }
            if ( menuText ==
                TextRepository.Instance.GetText("ShaftCenterlineXplorer.CreateViewObject.Text"))
            {
                return GetPlotObject(
                    XplorerType.ShaftCenterlineXplorer,
                    new PlotModel(),
                    treeElement);
            }
            if ( menuText ==
                TextRepository.Instance.GetText("XYScalarXplorer.CreateViewObject.Text"))
            {
                return GetPlotObject(
                    XplorerType.XYScalarXplorer,
                    new PlotModel(),
                    treeElement);
            }
            if ( menuText ==
                TextRepository.Instance.GetText("ScalarVsScalarXplorer.CreateViewObject.Text"))
            {
                return GetPlotObject(
                    XplorerType.ScalarVsScalarXplorer,
                    new PlotModel(),
                    treeElement);
            }
            if ( menuText ==
                TextRepository.Instance.GetText("OrbitOnlineXplorer.CreateViewObject.Text"))
            {
                return GetPlotObject(
                    XplorerType.OrbitOnlineXplorer,
                    new PlotModel(),
                    treeElement);
            }
            if ( menuText ==
                     TextRepository.Instance.GetText("VectorOnlineXplorer.CreateViewObject.Text"))
            {
                return GetPlotObject(
                    XplorerType.VectorOnlineXplorer,
                    new PlotModel(),
                    treeElement);
            }
            if ( menuText ==
                     TextRepository.Instance.GetText("SpectrumOnlineXplorer.CreateViewObject.Text"))
            {
                return GetPlotObject(
                    XplorerType.SpectrumOnlineXplorer,
                    new PlotModel(),
                    treeElement);
            }
            // Checked after all fixed view names because here the text is a machine-state name or
            // the primaries text; menuText is passed on so the four-argument overload can find the
            // matching child node. treeElement.PlotKey must not be null, since its Server is read.
            if (IsFilteredOrbitXplorerMenuText(menuText, treeElement.PlotKey.Server))
            {
                return GetPlotObject(
                    menuText,
                    XplorerType.FilteredOrbitXplorer,
                    new PlotModel(),
                    treeElement);
            }
            if (menuText == TextRepository.Instance.GetText("AirGapXplorer.CreateViewObject.Text"))
            {
                return GetPlotObject(
                    XplorerType.AirGapXplorer,
                    new PlotModel(),
                    treeElement);
            }
            // Profile and blade tip views start with Curve compression; the other menu-created
            // views keep the PlotModel defaults.
            if (menuText == TextRepository.Instance.GetText("ProfileXplorer.CreateViewObject.Text"))
            {
                return GetPlotObject(
                    XplorerType.ProfileXplorer,
                    new PlotModel { CompressionDisplayMode = PlotModel.CompressionMode.Curve },
                    treeElement);
            }
            if (menuText == TextRepository.Instance.GetText("BladeTipXplorer.CreateViewObject.Text"))
            {
                return GetPlotObject(
                    XplorerType.BladeTipXplorer,
                   new PlotModel { CompressionDisplayMode = PlotModel.CompressionMode.Curve },
                    treeElement);
            }
            if (menuText == TextRepository.Instance.GetText("MagneticFluxXplorer.CreateViewObject.Text"))
            {
                return GetPlotObject(
                    XplorerType.MagneticFluxXplorer,
                    new PlotModel(),
                    treeElement);
            }
            if (menuText == TextRepository.Instance.GetText("TempProfileXplorer.CreateViewObject.Text"))
            {
                return GetPlotObject(
                    XplorerType.TempProfileXplorer,
                    new PlotModel(),
                    treeElement);
            }
            // No known text matched; callers get null and must handle it.
            return null;
        }

        /// <summary>
        /// Create plotxplorer from PlotModes
        /// </summary>
        /// <param name="plotModel"></param>
        /// <param name="treeElement"></param>
        /// <returns></returns>
        public static PlotXplorer  GetPlotObject(PlotModel plotModel, ITreeElement treeElement)
        {
            // Unlike the private overload, this one reads PlotMode and leaves the model unchanged.
            // Several modes share one xplorer class: ScalarVsScalar opens an XYScalarXplorer,
            // Eccentricity an AirGapXplorer, and ProfileTrend, BladeTipCurve and MF a
            // ProfileXplorer. Any other mode returns null.
            switch (plotModel.PlotMode)
            {
                case PlotModel.PlotModes.MultiOrbit:
                    return new OrbitXplorer(plotModel, treeElement);
                case PlotModel.PlotModes.Orbit:
                    return new OrbitXplorer(plotModel, treeElement);
                case PlotModel.PlotModes.AWEK:
                    return new SpectrumXplorer(plotModel, treeElement);
                case PlotModel.PlotModes.Spectrum:
                case PlotModel.PlotModes.SkfAWEK12:
                case PlotModel.PlotModes.Cascade:
                case PlotModel.PlotModes.FullSpectrum:
                case PlotModel.PlotModes.EGTAWEK:
                    return new SpectrumXplorer(plotModel, treeElement);
                case PlotModel.PlotModes.Trend:
                    return new ScalarXplorer(plotModel, treeElement);
                case PlotModel.PlotModes.SkfTrend:
                    return new ScalarXplorer(plotModel, treeElement);
                case PlotModel.PlotModes.Digital:
                    return new ScalarXplorer(plotModel, treeElement);
                case PlotModel.PlotModes.Vector:
                    return new VectorXplorer(plotModel, treeElement);
                case PlotModel.PlotModes.CenterShaft:
                    return new ShaftCenterlineXplorer(plotModel, treeElement);
                case PlotModel.PlotModes.XYScalar:
                    return new XYScalarXplorer(plotModel, treeElement);
                case PlotModel.PlotModes.ScalarVsScalar:
                    return new XYScalarXplorer(plotModel, treeElement); 
                case PlotModel.PlotModes.EGT:
                    return new EGTXplorer(plotModel, treeElement);                    
                case PlotModel.PlotModes.PV:
                    return new PVXplorer(plotModel, treeElement); 
                case PlotModel.PlotModes.OnlineOrbit:
                    // Online modes are built through OnlineXplorerFactory instead of a
                    // constructor.
                    return OnlineXplorerFactory.CreateOnlineOrbitXplorer(plotModel, treeElement);                    
                case PlotModel.PlotModes.OnlineAwek:
                    return OnlineXplorerFactory.CreateOnlineSpectrumXplorer(plotModel, treeElement);
                case PlotModel.PlotModes.OnlineVector:
                    return OnlineXplorerFactory.CreateOnlineVectorXplorer(plotModel, treeElement);
                case PlotModel.PlotModes.FilteredOrbit:
                    return new FilteredOrbitXplorer(plotModel, treeElement);
                case PlotModel.PlotModes.Airgap: 
                case PlotModel.PlotModes.Eccentricity:
                    return new AirGapXplorer(plotModel, treeElement);
                case PlotModel.PlotModes.ProfileCurve:
                case PlotModel.PlotModes.ProfileTrend:
                case PlotModel.PlotModes.BladeTipCurve:
                case PlotModel.PlotModes.MF: 
                    return new ProfileXplorer(plotModel, treeElement);
               default:
                    return null;
            }
        }
        /// <summary>
        /// Opens the default xplorer for measurements that 
        /// normally have a doubleclick view defined or a treenode double cliked.
        /// </summary>
        /// <param name="plotModel"></param>
        /// <param name="treeElement"></param>
        /// <returns></returns>
        public static PlotXplorer GetDefaultPlotObject(PlotModel plotModel, ITreeElement treeElement)
        {
            // Flags are tested in this order and the first true one wins; a type flagged both as a
            // valid spectrum and a valid scalar opens a spectrum view.
            // treeElement.Id.Measurement.Type is dereferenced, so it must be set.
            if (treeElement.Id.Measurement.Type.IsValidSpectrum)
            {
                return GetPlotObject(XplorerType.SpectrumXplorer, plotModel, treeElement);
            }
            if (treeElement.Id.Measurement.Type.IsDut)
            {
                return GetPlotObject(XplorerType.OrbitXplorer, plotModel, treeElement);
            }
            if (treeElement.Id.Measurement.Type.IsValidScalar ||
                treeElement.Id.Measurement.Type.IsMachineState ||
                treeElement.Id.Measurement.Type.IsDigital ||
                treeElement.Id.Measurement.Type.IsLogic)
            {
                return GetPlotObject(XplorerType.ScalarXplorer, plotModel, treeElement);
            }
            // Scalar-vs-scalar measurements open in the plain scalar view here, not in the XY view
            // the menu offers.
            if (treeElement.Id.Measurement.Type.IsScalarVsScalar)
            {
                return GetPlotObject(XplorerType.ScalarXplorer, plotModel, treeElement);
            }
            if (treeElement.Id.Measurement.Type.IsBladeTip)
            {
                // Compression is set before dispatch; the enum overload then sets only PlotMode
                // and VsMode, so this value reaches the xplorer. Magnetic flux and temperature
                // profile use Raw below, profile segment data uses Curve.
                plotModel.CompressionDisplayMode = PlotModel.CompressionMode.Curve;
                return GetPlotObject(XplorerType.BladeTipXplorer, plotModel, treeElement);
            }
            if (treeElement.Id.Measurement.Type.IsMF)
            {
                plotModel.CompressionDisplayMode = PlotModel.CompressionMode.Raw;
                return GetPlotObject(XplorerType.MagneticFluxXplorer, plotModel, treeElement);
            }
            if (treeElement.Id.Measurement.Type.IsRT)
            {
                plotModel.CompressionDisplayMode = PlotModel.CompressionMode.Raw;
                return GetPlotObject(XplorerType.TempProfileXplorer, plotModel, treeElement);
            }
            if (treeElement.Id.Measurement.Type.IsSegData)
            {
                plotModel.CompressionDisplayMode = PlotModel.CompressionMode.Curve;
                return GetPlotObject(XplorerType.ProfileXplorer, plotModel, treeElement);
            }
            // Types matching none of the flags above get no default view.
            return null;
   
        }

        /// <summary>
        /// Create xplorer from enum
        /// </summary>
        /// <param name="plotType"></param>
        /// <param name="plotModel"></param>
        /// <param name="treeElement"></param>
        /// <returns></returns>
        private static PlotXplorer GetPlotObject(XplorerType plotType, PlotModel plotModel, ITreeElement treeElement)
        {
            // Mutates the caller's model so the xplorer is built with a mode that fits the chosen
            // kind. The ScalarXplorer case leaves PlotMode as it was. FilteredOrbitXplorer and
            // loading have no case and reach the final null; filtered orbits are built only by the
            // four-argument overload.
            switch (plotType)
            {
                case XplorerType.ScalarXplorer:
                    return new ScalarXplorer(plotModel, treeElement);
                case XplorerType.SpectrumXplorer:
                    // The spectrum mode follows the measurement name: awek gives AWEK, skf6 gives
                    // EGTAWEK, skf12 gives SkfAWEK12, and any other name gives Spectrum. All of
                    // them are plotted against frequency.
                    plotModel.PlotMode =
                        (treeElement.Id.Measurement.Type.MeasNameEnum == MeasName.awek) 
                        ? PlotModel.PlotModes.AWEK
                        : (treeElement.Id.Measurement.Type.MeasNameEnum == MeasName.skf6)
                        ? PlotModel.PlotModes.EGTAWEK
                        : (treeElement.Id.Measurement.Type.MeasNameEnum == MeasName.skf12)
                        ? PlotModel.PlotModes.SkfAWEK12
                        : PlotModel.PlotModes.Spectrum;
                    plotModel.VsMode = PlotModel.VsModes.Freq;
                    return new SpectrumXplorer(plotModel, treeElement);
                case XplorerType.OrbitXplorer:
                    plotModel.PlotMode = PlotModel.PlotModes.MultiOrbit;
                    return new OrbitXplorer(plotModel, treeElement);
                case XplorerType.PVXplorer:
                    plotModel.PlotMode = PlotModel.PlotModes.PV;
                    return new PVXplorer(plotModel, treeElement); 
                case XplorerType.VectorXplorer:
                    plotModel.PlotMode = PlotModel.PlotModes.Vector;
                    return new VectorXplorer(plotModel, treeElement);
                case XplorerType.ShaftCenterlineXplorer:
                    plotModel.PlotMode = PlotModel.PlotModes.CenterShaft;
                    return new ShaftCenterlineXplorer(plotModel, treeElement);
                case XplorerType.XYScalarXplorer:
                    plotModel.PlotMode = PlotModel.PlotModes.XYScalar;
                    return new XYScalarXplorer(plotModel, treeElement);
                // Uses the same class as the XY view; only the PlotMode written to the model
                // differs.
                case XplorerType.ScalarVsScalarXplorer:
                    plotModel.PlotMode = PlotModel.PlotModes.ScalarVsScalar;
                    return new XYScalarXplorer(plotModel, treeElement);
                case XplorerType.EGTXplorer:
                    plotModel.PlotMode = PlotModel.PlotModes.EGT;
                    return new EGTXplorer(plotModel, treeElement);
                case XplorerType.OrbitOnlineXplorer:
                    plotModel.PlotMode = PlotModel.PlotModes.OnlineOrbit;
                    return OnlineXplorerFactory.CreateOnlineOrbitXplorer(plotModel, treeElement);
                case XplorerType.VectorOnlineXplorer:
                    plotModel.PlotMode = PlotModel.PlotModes.OnlineVector;
                    return OnlineXplorerFactory.CreateOnlineVectorXplorer(plotModel, treeElement);
                case XplorerType.SpectrumOnlineXplorer:
                    plotModel.PlotMode = PlotModel.PlotModes.OnlineAwek;
                    return OnlineXplorerFactory.CreateOnlineSpectrumXplorer(plotModel, treeElement);
                case XplorerType.AirGapXplorer:
                    plotModel.PlotMode = PlotModel.PlotModes.Airgap;
                    return new AirGapXplorer(plotModel, treeElement);
                // Four kinds share ProfileXplorer and differ only in PlotMode: ProfileCurve,
                // BladeTipCurve, MF, and ProfileTrend for the temperature profile. All are plotted
                // against angle.
                case XplorerType.ProfileXplorer:
                    plotModel.PlotMode = PlotModel.PlotModes.ProfileCurve;
                    plotModel.VsMode = PlotModel.VsModes.Angle;
                    return new ProfileXplorer(plotModel, treeElement);
                case XplorerType.BladeTipXplorer:
                    plotModel.PlotMode = PlotModel.PlotModes.BladeTipCurve;
                    plotModel.VsMode = PlotModel.VsModes.Angle;
                    return new ProfileXplorer(plotModel, treeElement);
                case XplorerType.MagneticFluxXplorer:
                    plotModel.PlotMode = PlotModel.PlotModes.MF;
                    plotModel.VsMode = PlotModel.VsModes.Angle;
                    return new ProfileXplorer(plotModel, treeElement);
                case XplorerType.TempProfileXplorer:
                    plotModel.PlotMode = PlotModel.PlotModes.ProfileTrend;
                    plotModel.VsMode = PlotModel.VsModes.Angle;
                    return new ProfileXplorer(plotModel, treeElement);
          
            }
            return null;
        }
        /// <summary>
        /// Available xplorers on an measurement
        /// </summary>
        /// <param name="treeElement"></param>
        /// <returns></returns>
        private static XplorerType[] GetAvailablePlotTypes(ITreeElement treeElement)
        {
            // Online views are offered only for an instrument node of a safety system while
            // AnalyzerLightService is available. Orbit with bode gives orbit and vector online
            // views, and spectrum is added when online spectrum is enabled. If neither is set up,
            // control falls through to the measurement-type checks below instead of returning.
            if (CompassData.SafetySystem(treeElement.PlotKey) &&
                treeElement.Type == NodeType.Instrument &&
                DataModelSubsystem.AnalyzerLightService != null)
            {
                if ((OnlineMeasurementSetup.HasOnlineOrbitAndBode(treeElement.PlotKey)) &&
                    (OnlineMeasurementSetup.HasEnabledOnlineSpectrum(treeElement.PlotKey)))
                {
                    return new XplorerType[] 
                        {
                            XplorerType.OrbitOnlineXplorer,
                            XplorerType.VectorOnlineXplorer,
                            XplorerType.SpectrumOnlineXplorer
                        };
                }
                if (OnlineMeasurementSetup.HasOnlineOrbitAndBode(treeElement.PlotKey))
                {
                    return new XplorerType[] 
                        {
                            XplorerType.OrbitOnlineXplorer,
                            XplorerType.VectorOnlineXplorer
                        };
                }
                if (OnlineMeasurementSetup.HasEnabledOnlineSpectrum(treeElement.PlotKey))
                {
                    return new XplorerType[] 
                        {
                            XplorerType.SpectrumOnlineXplorer
                        };
                }
            }
            else if (treeElement.Type == NodeType.Measurement)
            {
                // A measurement node outside that branch gets only the placeholder entry, shown as
                // the fixed loading text.
                return new XplorerType[] { XplorerType.loading };
            }
            // The checks run from vector magnitude or phase, through DC, then scalar, digital,
            // spectrum and the rest, and the first match returns. The IsProfile flag narrows each
            // group's list to fewer views.
            if (treeElement.Id.Measurement.Type.IsVectorMagnitude || treeElement.Id.Measurement.Type.IsVectorPhase)
            {
                if (treeElement.Id.Measurement.Type.IsProfile)
                {
                    return new XplorerType[] 
                        {
                            XplorerType.ScalarXplorer,
                            XplorerType.VectorXplorer
                        };
                }
                return new XplorerType[] 
                    {
                        XplorerType.ScalarXplorer,
                        XplorerType.EGTXplorer,
                        XplorerType.VectorXplorer,
                        XplorerType.XYScalarXplorer,
                        XplorerType.ScalarVsScalarXplorer
                    };
            }
            // DC measurements are the only group here that offers the shaft-centerline view.
            if (treeElement.Id.Measurement.Type.IsDc)
            {
                if (treeElement.Id.Measurement.Type.IsProfile)
                {
                    return new XplorerType[] 
                        {
                            XplorerType.ScalarXplorer,
                            XplorerType.ShaftCenterlineXplorer
                        };
                }
                return new XplorerType[] 
                    {
                        XplorerType.ScalarXplorer,
                        XplorerType.ShaftCenterlineXplorer,
                        XplorerType.EGTXplorer,
                        XplorerType.XYScalarXplorer,
                        XplorerType.ScalarVsScalarXplorer,
                        XplorerType.AirGapXplorer
                    };
            }
            // Scalar measurements that are not profiles get scalar, EGT and both XY views.
            if (treeElement.Id.Measurement.Type.IsValidScalar)
            {
                if (treeElement.Id.Measurement.Type.IsProfile)
                {
                    return new XplorerType[] { XplorerType.ScalarXplorer };
                }
                if (! treeElement.Id.Measurement.Type.IsDc )
                {
                    return new XplorerType[] 
                        {
                            XplorerType.ScalarXplorer,
                            XplorerType.EGTXplorer,
                            XplorerType.XYScalarXplorer,
                            XplorerType.ScalarVsScalarXplorer
                        };
                }

                return new XplorerType[] 
                        {
                            XplorerType.ScalarXplorer,
                            XplorerType.EGTXplorer,
                            XplorerType.XYScalarXplorer,
                            XplorerType.ScalarVsScalarXplorer,
                            XplorerType.AirGapXplorer
                        };
            }
            // Digital, logic and machine-state measurements get only the scalar view, matching the
            // default chosen by GetDefaultPlotObject.
            if (treeElement.Id.Measurement.Type.IsDigital
                || treeElement.Id.Measurement.Type.IsLogic
                || treeElement.Id.Measurement.Type.IsMachineState)
            {
                return new XplorerType[] { XplorerType.ScalarXplorer };
            }
            if (treeElement.Id.Measurement.Type.IsValidSpectrum)
            {
                return new XplorerType[] { XplorerType.SpectrumXplorer };
            }
            if (treeElement.Id.Measurement.Type.IsDut)
            {
                return new XplorerType[] { XplorerType.OrbitXplorer };
            }
            if (treeElement.Id.Measurement.Type.IsAirGap)
            {
                return new XplorerType[] { XplorerType.ProfileXplorer };
            }
            if (treeElement.Id.Measurement.Type.IsMF)
            {
                return new XplorerType[] { XplorerType.MagneticFluxXplorer };
            }
            if (treeElement.Id.Measurement.Type.IsRT)
            {
                return new XplorerType[] { XplorerType.TempProfileXplorer };
            }
            if (treeElement.Id.Measurement.Type.IsBladeTip)
            {
                return new XplorerType[] { XplorerType.BladeTipXplorer };
            }
            // Fallback for types matching no flag, so the returned list is never empty.
            return new XplorerType[] { XplorerType.ScalarXplorer };
        }
 
        /// <summary>
        /// Create filteredorbit for each kind of MachineState
        /// </summary>
        /// <param name="menuText"></param>
        /// <param name="plotType"></param>
        /// <param name="plotModel"></param>
        /// <param name="treeElement"></param>
        /// <returns></returns>
        private static PlotXplorer GetPlotObject(string menuText, XplorerType plotType, PlotModel plotModel, ITreeElement treeElement)
        {
            // Looks through the element's children for a machine-state node whose MachineStateName
            // equals menuText and, if found, plots that node instead. When nothing matches, such
            // as for the primaries text, the original element is used. Each child key is expected
            // to resolve to an ITreeElement in DataCollector.DataCache, because the cast result is
            // dereferenced.
            foreach (CacheKey key in treeElement.Children)
            {
                ITreeElement machineState = DataCollector.DataCollector.DataCache.Get(key) as ITreeElement;

                if (machineState.Type == NodeType.MachineState)
                {
                    if (machineState.Id.MachineStateName == menuText)
                    {
                        treeElement = machineState;
                        break;
                    }
                }
            }
            // GetPlotObjectByMenu calls this overload only with FilteredOrbitXplorer; any other
            // kind returns null after the child search.
            if (plotType == XplorerType.FilteredOrbitXplorer)
            {
                plotModel.PlotMode = PlotModel.PlotModes.FilteredOrbit;
                return new FilteredOrbitXplorer(plotModel, treeElement);
            }
            return null;

        }

        /// <summary>
        /// Name of xplorer
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private static String getMenuString(XplorerType type)
        {

            // The placeholder has no repository key, so it gets a fixed literal.
            if (type == XplorerType.loading)
            {
                return "Loading...";
            }
            // Example: SpectrumXplorer gives the key "SpectrumXplorer.CreateViewObject.Text", the
            // same key GetPlotObjectByMenu compares against.
            return TextRepository.Instance.GetText(type.ToString() + ".CreateViewObject.Text");
        }
        /// <summary>
        /// Checks whether the menu text names a filtered orbit view
        /// </summary>
        /// <param name="menuText"></param>
        /// <param name="server"></param>
        /// <returns></returns>
        private static bool IsFilteredOrbitXplorerMenuText(string menuText, string server)
        {
            // True for the primaries text or the name of any of eight machine states. Names are
            // looked up per server, so the same state may match a different text on another
            // server.
            return menuText == TextRepository.Instance.GetText("FilteredOrbitXplorer.Primaries.Text") ||
                   menuText == MachineState.Instance.AsString(MachineStateId.UnknownMachineState, server) ||
                   menuText == MachineState.Instance.AsString(MachineStateId.RunUp, server) ||
                   menuText == MachineState.Instance.AsString(MachineStateId.SlowRollCompensation, server) ||
                   menuText == MachineState.Instance.AsString(MachineStateId.SlowRollDisturbance, server) ||
                   menuText == MachineState.Instance.AsString(MachineStateId.Steady, server) ||
                   menuText == MachineState.Instance.AsString(MachineStateId.StopRunUp, server) ||
                   menuText == MachineState.Instance.AsString(MachineStateId.StopRunDown, server) ||
                   menuText == MachineState.Instance.AsString(MachineStateId.Stop, server);
        }
    }
} //namespace
