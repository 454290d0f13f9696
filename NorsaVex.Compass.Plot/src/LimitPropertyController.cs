/*
 * Runs a modal dialog for editing alarm limits on one measurement and turns the entered values
 * into per-point limit arrays that it sends to a SetupLimitProvider. MeasLoaded_CreateDialog
 * builds and shows the dialog and wires its buttons; Preview, Save, Cancel and Fill then act on
 * that dialog instance. CalculateNewLimits takes reference curves from the provider's data, passes
 * them with the four dialog parameters through SmearNOff, and post-processes the arrays. The last
 * previewed or saved parameters are kept in static fields, so Fill can reuse them in any later
 * dialog from any controller instance.
 */
using System;
using System.Windows.Forms;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.SetupInterface;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.Compass.Plot;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Controls the setup of alarm limits and references in an independent WindowsForm.
    /// </summary>
    public class LimitPropertyController
    {

        /// <summary>
        /// Replaced by a new dialog each time MeasLoaded_CreateDialog runs; the four limit
        /// properties read it, and every button handler returns early while it is null.
        /// </summary>
        private Limitproperty dialog;
        private readonly SetupLimitProvider setupLimitProvider;

        /// <summary>
        /// Used to update the UI after the user has clicked on 'Preview'.
        /// </summary>
        private bool restoreOriginalData = false;


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="lp"></param>
        public LimitPropertyController(SetupLimitProvider lp)
        {
            this.setupLimitProvider = lp;
        }

        /// <summary>
        /// Event handler that shows the dialog; it unsubscribes itself first, so it runs once per
        /// subscription and a later event cannot open a second dialog.
        /// </summary>
        public void MeasLoaded_CreateDialog(Object sender, EventArgs args)
        {
            setupLimitProvider.RemoveEventHandler(MeasLoaded_CreateDialog);
            dialog = new Limitproperty(setupLimitProvider.SetupMeasname);
            // When the provider is not loaded, the dialog opens without initial limits, unit or
            // reference text; the reference interval below is still filled in.
            if (setupLimitProvider.IsLoaded)
            {
                dialog.InitHigh(setupLimitProvider.Data, setupLimitProvider.DangerHigh, setupLimitProvider.AlertHigh);
                dialog.InitLow(setupLimitProvider.Data, setupLimitProvider.DangerLow, setupLimitProvider.AlertLow);
                dialog.Unit = setupLimitProvider.Unit;
                // SVS plots show the reference range formatted from ReferenceLow, ReferenceHigh
                // and XUnit; all other plots show a fixed text.
                dialog.What = setupLimitProvider.IsSvsPlot ? String.Format(TextRepository.Instance.GetText("Plot.RefFromTo.Text"), setupLimitProvider.ReferenceLow,
                                                                           setupLimitProvider.ReferenceHigh,
                                                                           setupLimitProvider.XUnit)
                                      : TextRepository.Instance.GetText("Plot.RefOnSpec.Text");
            }
            var start = TextRepository.Instance.GetText("Plot.From.Text");
            // Interval times come from the provider's Unix start and end times and are formatted
            // with the default DateTime.ToString.
            var begin = UnixTime.ToDateTime(setupLimitProvider.GetDeltaUnixStartTime()).ToString();
            var end = TextRepository.Instance.GetText("Plot.To.Text");
            var stop = UnixTime.ToDateTime(setupLimitProvider.GetDeltaUnixEndTime()).ToString();
            dialog.ReferenceIntervalFrom = start + " " + begin;
            dialog.ReferenceIntervalTo = end + " " + stop;
            // Handlers are attached just before the modal show and detached right after it
            // returns, so a closed dialog keeps no link to this controller.
            dialog.CommitBtn.Click += LimitProperty_Save;
            dialog.PreviewButton.Click += LimitProperty_Preview;
            dialog.CancelBtn.Click += LimitProperty_Cancel;
            dialog.FillButton.Click += LimitProperty_Fill;
            // Fill is enabled only once a preview or save has stored limits in the static fields,
            // possibly from an earlier dialog.
            dialog.FillButton.Enabled = lastDangerHigh != null;
            // ShowDialog blocks until the dialog closes; if ThreadTransferChannel is not a
            // Control, the cast yields null and the dialog has no owner.
            dialog.ShowDialog(GlobalSettings.ThreadTransferChannel as Control);
            dialog.CommitBtn.Click -= LimitProperty_Save;
            dialog.PreviewButton.Click -= LimitProperty_Preview;
            dialog.CancelBtn.Click -= LimitProperty_Cancel;
            dialog.FillButton.Click -= LimitProperty_Fill;
        }

        /// <summary>
        /// Danger High(all lines) limit container
        /// </summary>
        private LimitsParameter DangerHigh
        {
            // These properties read straight from the dialog, so they can only be used after
            // MeasLoaded_CreateDialog has created it.
            get { return dialog.DangerHigh; }
        }

        /// <summary>
        /// Alert High(middle line) container
        /// </summary>
        private LimitsParameter AlertHigh
        {
            get { return dialog.AlertHigh; }
        }

        /// <summary>
        /// Danger Low(all lines) limit container
        /// </summary>
        private LimitsParameter DangerLow
        {
            get { return dialog.DangerLow; }
        }

        /// <summary>
        /// Alert Low(all lines) limit container
        /// </summary>
        private LimitsParameter AlertLow
        {
            get { return dialog.AlertLow; }
        }

        /// <summary>
        /// Builds the complete smear and offset limit arrays
        /// </summary>
        /// <returns>The limit arrays to be sent to to server for update</returns>
        private SpectrumLimits CalculateNewLimits(bool forsaving)
        {
            // Returns the limit arrays for the provider, or null only when saving and the limits
            // conflict; when Data is null it returns a new SpectrumLimits with no arrays filled.
            IScalarData data = setupLimitProvider.Data;
            SpectrumLimits result = new SpectrumLimits();
            float[] tmp = new float[0];
            if (data != null)
            {

                // By default every data point serves as a reference point.
                int reflength = data.Count;
                int length = 0;
                if (setupLimitProvider.SetupMeasname == MeasTypeNames.CPB ||
                     setupLimitProvider.SetupMeasname == MeasTypeNames.SvsCPB ||
                     setupLimitProvider.SetupMeasname == MeasTypeNames.SvsCPBWF)
                {
                    // CPB types count consecutive points from CPBOffset up to the first invalid
                    // YLast; e.g. CPBOffset 2, Count 10, YLast invalid at 6 gives reflength 4 and
                    // ref holds YMax of points 2 to 5 at indexes 0 to 3.
                    reflength = 0;
                    for (int i = data.CPBOffset; i < data.Count; i++)
                    {
                        if (data[i].YLast.Invalid)
                            break;
                        reflength++;
                    }
                    var tdm = new float[data.Count];
                    for (int i = 0; i < data.Count; i++)
                        tdm[i] = (float)MeasurementValue.InvalidValue;

                    for (int i = data.CPBOffset; i < reflength + data.CPBOffset; ++i)
                    {
                        tdm[i - data.CPBOffset] = (float)data[i].YMax;
                        ++length;
                    }
                    // In this branch tmp stays an empty array, so SmearNOff gets no minimum curve.
                    result.@ref = new float[length];
                    for (int i = 0; i < length; ++i)
                        result.@ref[i] = tdm[i];
                }
                else
                {
                    result.@ref = new float[reflength];
                    tmp = new float[reflength];
                    for (int i = 0; i < reflength; ++i)
                    {
                        result.@ref[i] = (float)data[i].YMax;
                        // The minimum curve falls back to YLast where YMin is invalid.
                        tmp[i] = (float)(data[i].YMin.Invalid ? data[i].YLast : data[i].YMin);
                    }
                }
                SmearNOff smear = new SmearNOff();
                // The result is replaced by what SmearNOff builds from the reference, the minimum
                // curve and the four dialog parameters.
                result = smear.GetSmearAndOffsetLimits(result.@ref, tmp,
                                                       DangerHigh, AlertHigh, AlertLow, DangerLow);
                if (setupLimitProvider.SetupMeasname == MeasTypeNames.CPB ||
                    setupLimitProvider.SetupMeasname == MeasTypeNames.SvsCPB ||
                    setupLimitProvider.SetupMeasname == MeasTypeNames.SvsCPBWF)
                {
                    // For CPB types, each position whose reference is the invalid marker gets the
                    // invalid marker in every limit array present.
                    for (int i = 0; i < result.@ref.Length; ++i)
                    {
                        if (result.@ref[i] == (float)MeasurementValue.InvalidValue)
                        {
                            if (result.high != null)
                                result.high[i] = (float)MeasurementValue.InvalidValue;
                            if (result.highHigh != null)
                                result.highHigh[i] = (float)MeasurementValue.InvalidValue;
                            if (result.low != null)
                                result.low[i] = (float)MeasurementValue.InvalidValue;
                            if (result.lowLow != null)
                                result.lowLow[i] = (float)MeasurementValue.InvalidValue;
                        }
                    }
                }

                // SVS plots fill invalid gaps in each limit array present (see Validate).
                if (setupLimitProvider.IsSvsPlot)
                {
                    if (result.high != null)
                        Validate(result.high);
                    if (result.highHigh != null)
                        Validate(result.highHigh);
                    if (result.low != null)
                        Validate(result.low);
                    if (result.lowLow != null)
                        Validate(result.lowLow);
                    // Non-bipolar measurements cannot go below zero, so negative limits are
                    // clamped; the low limit becomes 0.0001 instead of 0.
                    if (!setupLimitProvider.MeasType.IsBipolar)
                    {
                        for (int i = 0; i < result.@ref.Length; ++i)
                        {
                            if (result.high != null && result.high[i] < 0)
                                result.high[i] = 0;
                            if (result.highHigh != null && result.highHigh[i] < 0)
                                result.highHigh[i] = 0;
                            if (result.low != null && result.low[i] < 0)
                                result.low[i] = 0.0001f;
                            if (result.lowLow != null && result.lowLow[i] < 0)
                                result.lowLow[i] = 0;
                        }
                    }
                }

                // On a conflict the user is told; Preview still gets the result to display, while
                // Save gets null and keeps the dialog open.
                if (!smear.GetConsistentLimits(result, DangerHigh, AlertHigh, AlertLow, DangerLow))
                {
                    MessageBox.Show(TextRepository.Instance.GetText("Plot.LimitsConflict.Text"));
                    if (!forsaving)
                        return result;
                    return null;
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces invalid entries in place: leading gaps copy the first valid value, trailing
        /// ones the last valid value, and inner gaps are linearly interpolated. If no entry is
        /// valid, entries are copied from index 0, which is itself invalid, so the array stays
        /// invalid.
        /// </summary>
        private static void Validate(float[] values)
        {
            int first = GetFirstValidIndex(values);
            int last = GetLastValidIndex(values);
            // When no value is valid, first is -1 and is set to 0 for use below.
            if (first > 0)
            {
                for (int i = 0; i < first; i++)
                    values[i] = values[first];
            }
            else
                first = 0;
            if (last > 0)
            {
                for (int i = last; i < values.Length; i++)
                    values[i] = values[last];
            }
            // Inner gaps interpolate from already filled neighbours; e.g. [1, inv, inv, 4] gives
            // index 1 = 1 + 3*1/3 = 2, then index 2 = 2 + 2*1/2 = 3.
            for (int i = 0; i < values.Length; i++)
            {
                if (new MeasurementValue(values[i]).Invalid)
                {
                    int next = GetNextValueIndex(values, i);
                    int prev = GetPrevValueIndex(values, i);
                    if (next > i)
                    {
                        int d = next - prev;
                        var e = prev < 0 ? 0 : values[next] - values[prev];
                        values[i] = prev < 0 ? values[next] : values[prev] + e * (i - prev) / d;
                    }
                    else
                        values[i] = prev < 0 ? values[first] : values[prev];
                }
            }
        }

        /// <summary>
        /// Returns the index of the first valid entry, or -1 if none is valid.
        /// </summary>
        private static int GetFirstValidIndex(float[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (!new MeasurementValue(values[i]).Invalid)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Scans forward from the first valid index and keeps the latest valid one; returns -1 if
        /// none is valid.
        /// </summary>
        private static int GetLastValidIndex(float[] values)
        {
            int last = GetFirstValidIndex(values);
            for (int i = (last >= 0 ? last : 0); i < values.Length; i++)
            {
                if (!new MeasurementValue(values[i]).Invalid)
                    last = i;
            }
            return last;
        }

        /// <summary>
        /// Returns the nearest valid index after currentIndex, or -1.
        /// </summary>
        private static int GetNextValueIndex(float[] values, int currentIndex)
        {
            for (int i = currentIndex + 1; i < values.Length; i++)
            {
                if (!new MeasurementValue(values[i]).Invalid)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns the nearest valid index before currentIndex, or -1.
        /// </summary>
        private static int GetPrevValueIndex(float[] values, int currentIndex)
        {
            for (int i = currentIndex - 1; i >= 0; i--)
            {
                if (!new MeasurementValue(values[i]).Invalid)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// EventHandler for Limit Dialog.
        /// </summary>
        /// <param name="sender">save button</param>
        /// <param name="e">empty</param>
        private void LimitProperty_Save(object sender, EventArgs e)
        {
            // Sends the limits for preview and then for saving, and remembers them for Fill. The
            // dialog closes after success or after an exception (with a message); when the limits
            // conflict, it shows the message and stays open.
            if (dialog == null) return;
            SpectrumLimits lim = CalculateNewLimits(true);
            if (lim != null)
            {
                try
                {
                    setupLimitProvider.PreviewLimitProperty(lim, DangerHigh, AlertHigh, AlertLow, DangerLow);
                    setupLimitProvider.SaveLimitProperty(lim, DangerHigh, AlertHigh, AlertLow, DangerLow);
                    SaveLastLimits();
                }
                catch
                {
                    Showmessage();
                }
                dialog.Close();
            }
            else
                Showmessage();

        }

        /// <summary>
        /// Eventhandler for Limit Dialog.
        /// </summary>
        /// <param name="sender">fill button</param>
        /// <param name="e">empty</param>
        private void LimitProperty_Fill(object sender, EventArgs e)
        {
            // Loads the last previewed or saved parameters into the dialog's input fields without
            // sending anything to the provider.
            if (dialog == null) return;
            dialog.InitHigh(setupLimitProvider.Data, lastDangerHigh, lastAlertHigh);
            dialog.InitLow(setupLimitProvider.Data, lastDangerLow, lastAlertLow);
        }

        private static void Showmessage()
        {
            MessageBox.Show(TextRepository.Instance.GetText("Plot.LimitsNotSaved.Text"));
        }

        /// <summary>
        /// Callback for Limit Dialog.
        /// </summary>
        /// <param name="sender">preview button</param>
        /// <param name="e">empty</param>
        private void LimitProperty_Preview(object sender, EventArgs e)
        {
            if (dialog == null) return;
            // Passing false makes conflicting limits still come back, so the user can see them.
            SpectrumLimits lim = CalculateNewLimits(false);
            setupLimitProvider.PreviewLimitProperty(lim, DangerHigh, AlertHigh, AlertLow, DangerLow);
            SaveLastLimits();
            // Marks that the provider now shows preview limits, so Cancel knows it must revert
            // them.
            restoreOriginalData = true;
        }

        /// <summary>
        /// Callback for Limit Dialog.
        /// </summary>
        /// <param name="sender">cancel button</param>
        /// <param name="e">empty</param>
        private void LimitProperty_Cancel(object sender, EventArgs e)
        {
            if (dialog == null) return;
            // The provider is asked to revert only if a preview was sent during this dialog
            // session.
            if (restoreOriginalData)
            {
                setupLimitProvider.CancelLimitProperty();
            }
            dialog.Close();
        }

        /// <summary>
        /// Forwards a single point to the provider's preview update for Danger High.
        /// </summary>
        public void UpdateDangerHigh(double x, double y)
        {
            setupLimitProvider.PreviewUpdateDangerHigh(x, y);
        }

        /// <summary>
        /// Static, so they are shared by every controller and kept after a dialog closes; they hold
        /// whatever the dialog properties returned at the last preview or save.
        /// </summary>
        private static LimitsParameter lastDangerHigh;
        private static LimitsParameter lastAlertHigh;
        private static LimitsParameter lastDangerLow;
        private static LimitsParameter lastAlertLow;
        
        private void SaveLastLimits()
        {
            lastDangerHigh = DangerHigh;
            lastAlertHigh = AlertHigh;
            lastDangerLow = DangerLow;
            lastAlertLow = AlertLow;
        }
    }
}
