/*
 * Event data for a sideband cursor. The constructor picks the central frequency as the raw entry
 * with modulation 0 and the selected sideband frequency as the entry matching ModulationSelected.
 * The delta, auto-adjust settings and visible sideband pins are passed through unchanged.
 */
using System;
using System.Collections.Generic;

namespace NorsaVex.Compass.Plot.PlotCursor
{
    /// <summary>
    /// Create an event argument for a sidebandcursor.
    /// </summary>
    public class SidebandEventArgs : EventArgs
    {
        public double PositionCentral;
        public string PositionCentralValue;
        public double Delta;
        public string DeltaValue;
        public int ModulationSelected;
        public bool Zoom;
        public double FreqModulSelected;
        public string FreqModulSelectedValue;
        public AutoAdjustData AutoAdjust;
        public List<PhysicalPin> ListSB;
        public bool MarkerOnFocus;

        //Constructor of event argument for sideband cursor
        public SidebandEventArgs(int modulSelected, bool zoom, List<UISidebandCursor.RawSideband> listSideBandForReadout,
            List<PhysicalPin> listSideBand, double delta, AutoAdjustData autoAdjust, bool markerOnFocus)
        {
            PositionCentral = listSideBandForReadout.Find(FindCentral)._rawFreq;
            // ModulationSelected must be assigned before the second Find, because
            // FindModulSelected reads this field.
            ModulationSelected = modulSelected;
            Zoom = zoom;
            FreqModulSelected = listSideBandForReadout.Find(FindModulSelected)._rawFreq;
            // The delta is stored as given, not derived from the list.
            Delta = delta;
            AutoAdjust = autoAdjust;
            ListSB = listSideBand;
            MarkerOnFocus = markerOnFocus;
        }

        private bool FindCentral(UISidebandCursor.RawSideband rawSideband)
        {
            return rawSideband._modul == 0;
        }

        private bool FindModulSelected(UISidebandCursor.RawSideband rawSideband)
        {
            return rawSideband._modul == ModulationSelected;
        }
    }
}
