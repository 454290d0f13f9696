/*
 * Builds each kind of plot cursor when the plot settings enable it and the plot mode allows it.
 * Every Create method follows the same order. It builds a UI cursor on the manager's chart with
 * the given readout and registers it with CursorManager under a fixed name. It then wraps it in a
 * logical cursor, adds that to the display with the caller's handler, and calls Refresh with
 * notify set to true so the handler receives the starting position. CursorManager.AddCursor makes
 * each newly added cursor the keyboard cursor, so the order in which these methods are called
 * decides which one keys control. Where stored positions are -1, defaults are derived from the
 * visible range and written back into settings.
 */
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.Plot.Displays;

namespace NorsaVex.Compass.Plot.PlotCursor
{
    internal class CursorFactory
    {
        private CursorManager cursorManager;
        private PlotModel settings;

        public CursorFactory(CursorManager cursorManager, PlotModel settings)
        {
            this.cursorManager = cursorManager;
            this.settings = settings;
        }

        #region Cursor Creation, hard coded per cursor with specific parameters

        /// <summary>
        /// Create a single cursor and add to managers cursor collection and display cursor collection.
        /// </summary>
        public void CreateSingleCursorIfActive(Display userDisplay, CursorReadOut readout, CursorEventHandler cursor_changed)
        {
            // The single cursor is skipped in Waterfall3D and Scope modes. The stored x value is
            // converted to an index both for construction and for the refresh.
            if (settings.PlotMode != PlotModel.PlotModes.Waterfall3D &&
                settings.PlotMode != PlotModel.PlotModes.Scope)
            {
                IuiCursor uicursor = new UISingleCursor(cursorManager.Chart, readout, userDisplay.XAxis);
                cursorManager.AddCursor(CursorNames.SingleCursorName, uicursor);

                ICursor cursor = new SingleCursor(uicursor, userDisplay.GetXIndexFromValue(settings.CursorXValue));

                userDisplay.CursorAdd(CursorNames.SingleCursorName, cursor, cursor_changed);
                cursor.Refresh(userDisplay.GetXIndexFromValue(settings.CursorXValue), true);
            }
        }
        public void CreateSidebandCursorIfActive(Display userDisplay, CursorReadOut readout, SidebandEventHandler sidebandcursor_changed, XAxisData axisData)
        {
            if (settings.ShowSidebandCursor &&
                settings.PlotMode != PlotModel.PlotModes.Waterfall3D &&
                settings.PlotMode != PlotModel.PlotModes.Scope)
            {
                // The auto-adjust step is the axis resolution, so AutoAdjust probes one resolution
                // bin either side of the cursor.
                UISidebandCursor uicursor = new UISidebandCursor(cursorManager.Chart, readout,
                    userDisplay, settings.SidebandCursorSelectedMod, axisData,
                    new AutoAdjustData(settings.SidebandCursorAutoAdjust, axisData.Resolution));
                cursorManager.AddCursor(CursorNames.SidebandcursorName, uicursor);

                // A stored central of -1 means no position was kept. The central is placed
                // mid-range and the delta is set to a tenth of the width, e.g. XFrom 0 and XTo
                // 1000 give central 500 and delta 100. The values are stored back in settings.
                if (settings.SidebandCursorXCentral == -1) //Basic case when no central is given
                {
                    settings.SidebandCursorXCentral = (userDisplay.XTo + userDisplay.XFrom) / 2;
                    settings.SidebandCursorXDelta = (userDisplay.XTo - userDisplay.XFrom) / 10;
                    settings.SidebandCursorSelectedMod = 0;
                }

                ISidebandCursor cursor = new SidebandCursor(uicursor,
                    userDisplay.GetXIndexFromValue(settings.SidebandCursorXCentral));

                userDisplay.CursorAdd(CursorNames.SidebandcursorName, cursor, sidebandcursor_changed);
                // Refresh receives the central and delta as x values, while the constructor above
                // receives the central converted to an index.
                cursor.Refresh(settings.SidebandCursorXCentral, settings.SidebandCursorXDelta, true);
            }
        }
        public void CreateHarmonicCursorIfActive(Display userDisplay, CursorReadOut readout, HarmonicEventHandler harmoniccursor_changed, XAxisData axisData)
        {
            // The harmonic cursor also requires a non-empty x range, so an axis whose minimum
            // equals its maximum gets no harmonic cursor.
            if (settings.ShowHarmoCursor &&
                settings.PlotMode != PlotModel.PlotModes.Waterfall3D &&
                settings.PlotMode != PlotModel.PlotModes.Scope &&
                axisData._minXValue != axisData._maxXValue)
            {
                UIHarmonicCursor uicursor = new UIHarmonicCursor(cursorManager.Chart, readout,
                                userDisplay, settings.HarmoCursorSelectedHarmo, axisData,
                                new AutoAdjustData(settings.HarmoCursorAutoAdjust, axisData.Resolution));
                cursorManager.AddCursor(CursorNames.HarmocursorName, uicursor);

                IHarmoCursor cursor = new HarmonicCursor(uicursor, userDisplay.GetXIndexFromValue(settings.HarmoCursorXFund));

                userDisplay.CursorAdd(CursorNames.HarmocursorName, cursor, harmoniccursor_changed);
                // As with the sideband cursor, Refresh receives the fundamental as an x value, not
                // an index.
                cursor.Refresh(settings.HarmoCursorXFund, true);
            }
        }
        public void CreateCutCursorIfActive(Display userDisplay, CursorReadOut readout, DeltaEventHandler cutCursor_changed, XAxisData axisData)
        {
            // Unlike the other cursors, the cut cursor is also allowed in Waterfall3D; only Scope
            // mode excludes it.
            if (settings.ShowCutCursor
                && settings.PlotMode != PlotModel.PlotModes.Scope)
            {
                // Defaults apply only when both ends are -1. They place the cut at 10% and 20% of
                // the visible width, e.g. 0..1000 gives 100 and 200.
                if (settings.CutCursorXFrom == -1 && settings.CutCursorXTo == -1)
                {
                    settings.CutCursorXFrom = userDisplay.XFrom + (userDisplay.XTo - userDisplay.XFrom) / 10;
                    settings.CutCursorXTo = userDisplay.XFrom + 2  * (userDisplay.XTo - userDisplay.XFrom) / 10;
                }
                UICutCursor uicursor = new UICutCursor(cursorManager.Chart, readout, userDisplay, axisData);

                uicursor.ShowGridlines(settings.ShowGrid);
                cursorManager.AddCursor(CursorNames.CutcursorName, uicursor);

                CutCursor cursor = new CutCursor(uicursor, userDisplay.GetXIndexFromValue(settings.CutCursorXFrom),
                        userDisplay.GetXIndexFromValue(settings.CutCursorXTo));
                // CutCursor implements both IDeltaCursor and ICursor. The cast selects the
                // CursorAdd overload that takes a DeltaEventHandler.
                userDisplay.CursorAdd(CursorNames.CutcursorName, (IDeltaCursor)cursor, cutCursor_changed);
                    cursor.Refresh(userDisplay.GetXIndexFromValue(settings.CutCursorXFrom),
                    userDisplay.GetXIndexFromValue(settings.CutCursorXTo), true);
            }
        }
        public void Create3DWaterfallCursor(Display userDisplay, CursorReadOut readout, Cursor3DWaterEventHandler cursor3DWater_changed)
        {
            // Only in Waterfall3D mode. The display is cast to WaterfallDisplay, so any other
            // display type throws InvalidCastException here.
            if (settings.PlotMode == PlotModel.PlotModes.Waterfall3D)
            {
                UI3DWaterfallCursor uicursor = new UI3DWaterfallCursor(cursorManager.Chart, readout, (WaterfallDisplay)userDisplay);
                cursorManager.AddCursor(CursorNames.Cursor3DWaterName, uicursor);

                ICursor3DWater cursor = new Cursor3DWater(uicursor, userDisplay.GetXIndexFromValue(settings.CursorXValue));

                userDisplay.CursorAdd(CursorNames.Cursor3DWaterName, cursor, cursor3DWater_changed);
                // The series to show comes from settings together with the converted x position.
                cursor.Refresh(userDisplay.GetXIndexFromValue(settings.CursorXValue),
                    settings.Cursor3DWaterSerie, true);
            }
        }

       public void CreateDeltaDiffCursor(Display userDisplay, CursorReadOut readout, DeltaDiffEventHandler deltadiffcursor_changed)
        {
            if (settings.ShowDeltadiffCursor &&
                settings.PlotMode != PlotModel.PlotModes.Waterfall3D &&
                settings.PlotMode != PlotModel.PlotModes.Scope)
            {
                // Both ends at -1 means no stored positions. The two cursors default to 10% and
                // 30% of the visible width, e.g. 0..1000 gives 100 and 300.
                if (settings.DeltaDiffXCursor1 == -1 && settings.DeltaDiffXCursor2 == -1)
                {
                    settings.DeltaDiffXCursor1 = userDisplay.XFrom + (userDisplay.XTo - userDisplay.XFrom) / 10;
                    settings.DeltaDiffXCursor2 = userDisplay.XFrom + 3 * (userDisplay.XTo - userDisplay.XFrom) / 10;
                }
             UIDeltaDiffCursor uicursor = new UIDeltaDiffCursor(cursorManager.Chart, readout, userDisplay);
             cursorManager.AddCursor(CursorNames.DeltadiffcursorName, uicursor);

                IDeltaDiffCursor cursor = new DeltaDiffCursor(uicursor, userDisplay.GetXIndexFromValue(settings.DeltaDiffXCursor1));

                userDisplay.CursorAdd(CursorNames.DeltadiffcursorName, cursor, deltadiffcursor_changed);
                // DeltaDiffSelected decides whether the first cursor is the one moved by
                // Left/Right keys.
                cursor.Refresh(userDisplay.GetXIndexFromValue(settings.DeltaDiffXCursor1),
                    userDisplay.GetXIndexFromValue(settings.DeltaDiffXCursor2),
                    settings.DeltaDiffSelected, true);
            }
        }

       public void CreateLimitCursor(Display userDisplay, CursorReadOut limitReadout, CursorEventHandler limitcursor_changed)
       {
           // The limit cursor is a second UISingleCursor with its own readout, registered under a
           // separate name so it can coexist with the single cursor.
           if (settings.LimitCursor &&
               settings.PlotMode != PlotModel.PlotModes.Waterfall3D &&
               settings.PlotMode != PlotModel.PlotModes.Scope)
           {
               IuiCursor uicursor = new UISingleCursor(cursorManager.Chart, limitReadout, userDisplay.XAxis);
               cursorManager.AddCursor(CursorNames.LimitcursorName, uicursor);

               ICursor limit = new SingleCursor(uicursor, userDisplay.GetXIndexFromValue(settings.LimitXValue));

               userDisplay.CursorAdd(CursorNames.LimitcursorName, limit, limitcursor_changed);
               limit.Refresh(userDisplay.GetXIndexFromValue(settings.LimitXValue), true);
           }
       }

       #endregion

    }
}
