/*
 * Defines the event data and wrapper for the harmonic cursor. HarmonicEventArgs takes the raw
 * harmonic list and picks out two frequencies: the entry numbered 0 becomes the fundamental
 * Position, and the entry matching the selected harmonic gives FreqHarmoSelected. HarmonicCursor
 * subscribes to a UIHarmonicCursor before initialising it and re-raises its changes with itself as
 * sender. Clear unsubscribes and removes the UI cursor.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace NorsaVex.Compass.Plot.PlotCursor
{
    public class HarmonicEventArgs : EventArgs
    {
        public double Position;
        public string PositionValue;
        public int HarmoSelected;
        public bool Zoom;
        public double FreqHarmoSelected;
        public string FreqHarmoSelectedValue;
        public AutoAdjustData AutoAdjust;
        public List<PhysicalPin> ListHarmos;
        public bool MarkerOnFocus; //Triggering annotative line in the display.

        public HarmonicEventArgs(int harmoSelected, bool zoom, List<UIHarmonicCursor.RawHarmo> listHarmosForReadOut, 
            List<PhysicalPin> listHarmos, AutoAdjustData autoAdjust, bool markerOnFocus)
        {
            // The fundamental is the raw entry with harmonic number 0, so Position is its raw
            // frequency.
            Position = listHarmosForReadOut.Find(FindFund)._rawFreq;
            // HarmoSelected has to be set before the Find below, because FindHarmoSelected
            // compares each entry with this field.
            HarmoSelected = harmoSelected;
            Zoom = zoom;
            FreqHarmoSelected = listHarmosForReadOut.Find(FindHarmoSelected)._rawFreq;
            // PositionValue and FreqHarmoSelectedValue are left unset by this constructor.
            AutoAdjust = autoAdjust;
            ListHarmos = listHarmos;
            MarkerOnFocus = markerOnFocus;
        }

        /*Support functions for lambda function calls*/
        private bool FindFund(UIHarmonicCursor.RawHarmo rawHarmo)
        {
            return rawHarmo._harmo == 0;
        }

        private bool FindHarmoSelected(UIHarmonicCursor.RawHarmo rawHarmo)
        {
            return rawHarmo._harmo == HarmoSelected;
        }
    }


    public class HarmonicCursor : IHarmoCursor
    {
        #region Class variables

        private UIHarmonicCursor uihcursor;
        private int cursorIndex; //Row number allocated in readout matrix

        #endregion

        #region Class Properties and Methods

        public HarmonicCursor(UIHarmonicCursor uihcursor, double initValue)
        {
            this.uihcursor = uihcursor;
            // The handler is attached before InitCursor, so changes raised during initialisation
            // are already forwarded.
            uihcursor.HarmChanged +=
                new HarmonicEventHandler(uihcursor_HarmoChanged);
            cursorIndex = uihcursor.InitCursor(initValue);
        }
        public void Clear()
        {
            uihcursor.HarmChanged -= new HarmonicEventHandler(uihcursor_HarmoChanged);
            uihcursor.RemoveCursor();
        }
        public event HarmonicEventHandler HarmoChanged;

        public void Refresh(double pos, bool notify)
        {
            uihcursor.RefreshCursor(pos, notify);
        }

        public void WriteLine(Color col, int index, string text)
        {
            uihcursor.WriteLine(col, index, text);
        }

        #endregion

        #region Event handler wrapper

        /// <summary>
        /// Forwards with the HarmonicCursor as sender; when nothing is subscribed the event is
        /// dropped.
        /// </summary>
        private void uihcursor_HarmoChanged(object sender, HarmonicEventArgs e)
        {
            if (HarmoChanged != null)
                HarmoChanged.Invoke(this, e);
        }

        #endregion
    }
}
