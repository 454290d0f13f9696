/*
 * A Windows Forms dialog that edits two numbers shown against two y-axes and writes them into a
 * shared PlotModel. The IOffsetSettings type picks the mode: slow roll magnitude and phase
 * compensation, or a shaft centreline vertical and horizontal offset. Every value passes through
 * Formatter.FormatTextBox, which gives the box text, the unit label and a scaling factor. Typed
 * text is parsed, range-checked and multiplied by that factor into value1/value2, and validate
 * then colours the boxes and gates OK and Apply. OK and Apply write to the model, with OK also
 * closing; Reset writes zeros at once, and Get Cursor Values pulls two readings through a
 * delegate.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

using NorsaVex.Compass;
using NorsaVex.Compass.Plot.Common;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using log4net;

#endregion

namespace NorsaVex.Compass.Plot.Dialogs
{
    /// <summary>
    /// Both value fields hold model-unit numbers; what the boxes show is a formatted, scaled
    /// rendering of them.
    /// </summary>
    public class OffsetSettings : Form
    {

        #region used components
        private PlotModel settings;
        private IYaxis yAxis1, yAxis2;
        /// <summary>
        /// Model-unit values; for the centreline type they are the negated model offsets, so value1
        /// = 2.5 stands for VerticalOffset = -2.5.
        /// </summary>
        private float value1, value2;
        /// <summary>
        /// Stay false until each box has parsed once, so OK and Apply are disabled until both boxes
        /// hold acceptable text.
        /// </summary>
        private bool value1OK, value2OK;
        private CursorValuesDelegate cursorValues;
        /// <summary>
        /// Last text written by the formatter; a box whose text still equals it is not re-parsed,
        /// so the unrounded value survives reformatting.
        /// </summary>
        private string orgValue1String, unitStringValue1;
        /// <summary>
        /// Multiplier from the number typed in box 1 to value1, refreshed each time the formatter
        /// runs.
        /// </summary>
        private double value1Scaling;
        private string orgValue2String, unitStringValue2;
        private double value2Scaling;
        private IOffsetSettings offsetSetting;

        /// <summary>
        /// Non-zero magnitudes must lie in [0.001, 9999]; exactly zero is also accepted.
        /// </summary>
        private const float minValue = 0.001f;
        private const float maxValue = 9999f;
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region designer components
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button applyButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button getCursorValuesButton;
        public System.Windows.Forms.Label offsetSettingsLabel1;
        public System.Windows.Forms.Label offsetSettingsLabel2;
        private System.Windows.Forms.Label value1Unit;
        private System.Windows.Forms.Label value2Unit;
        private System.Windows.Forms.TextBox value1TextBox;
        private System.Windows.Forms.TextBox value2TextBox;
        public System.Windows.Forms.CheckBox chBoxUseOffset;
        private System.Windows.Forms.Panel resetPanel;
        private System.Windows.Forms.Button resetButton;
        #endregion

        /// <summary>
        /// Localised texts are set first and then SetDialogControls replaces the title and Apply
        /// text; offsetSetting must be assigned before that call reads it.
        /// </summary>
        public OffsetSettings(IOffsetSettings offsetSettings, PlotModel settings, CursorValuesDelegate cursorValues, IYaxis value1YAxis, IYaxis value2YAxis )
        {
            InitializeComponent();
            UpdateLabels();
            offsetSetting = offsetSettings;
            SetDialogControls();

            // Because && binds tighter than ||, slow roll compensation always enables the boxes,
            // while centreline edit enables them only when UseOffset is set.
            if (settings.UseOffset &&
                offsetSetting.OffsetSettingType == OffsetSettingsType.ShaftCentrelineEditOffset ||
                offsetSetting.OffsetSettingType == OffsetSettingsType.SlowRollVectorCompensation)
            {
                EnableControls(true);
            }
            else
            {
                EnableControls(false);
            }

            switch (offsetSetting.OffsetSettingType)
            {
                case OffsetSettingsType.SlowRollVectorCompensation:
                    // While compensation is active the cursor button stays off; the model's flag
                    // decides, not the loaded values.
                    getCursorValuesButton.Enabled = !settings.SlowRollVectorCompensation;
                    value1 = settings.SlowRollMagnitude;
                    value2 = settings.SlowRollPhase;
                    break;

                case OffsetSettingsType.ShaftCentrelineEditOffset:
                    // Stored offsets are negated for display and negated again in
                    // MoveToOffsetPosition, so an unchanged OK writes the same offsets back.
                    value2 = (float)(settings.HorizontalOffset * -1);
                    value1 = (float)(settings.VerticalOffset * -1);
                    break;
            }
            // The model field is set only after the switch, which reads from the parameter; other
            // handlers use this field.
            this.settings = settings;
            this.cursorValues = cursorValues;
            yAxis1 =  value1YAxis;
            yAxis2 = value2YAxis;
            // The formatter returns the box text, unit string and scaling through out parameters;
            // these are set before the boxes are filled below.
            NorsaVex.Compass.Plot.Common.Formatter.FormatTextBox(value1, value1YAxis.UnitText, value1YAxis.Meas, out orgValue1String, out unitStringValue1, out value1Scaling);
            NorsaVex.Compass.Plot.Common.Formatter.FormatTextBox(value2, value2YAxis.UnitText, value2YAxis.Meas, out orgValue2String, out unitStringValue2, out value2Scaling);

            // A zero value shows the axis caption instead of the formatter's unit string.
            value1Unit.Text = value1 != 0 ? unitStringValue1 : value1YAxis.CaptionText;
            value2Unit.Text = value2 != 0 ? unitStringValue2 : value2YAxis.CaptionText;

            // Setting Text raises TextChanged; since the text equals orgValue1String the handler
            // keeps value1 and only updates the flags and button state.
            value1TextBox.Text = orgValue1String;
            value2TextBox.Text = orgValue2String;
            // For a zero value typed input is divided by the axis label scaling instead; with
            // LabelScaling 1000, typing 5 gives value1 = 0.005.
            value1Scaling = (value1 != 0) ? value1Scaling : 1 / yAxis1.LabelScaling;
            value2Scaling = (value2 != 0) ? value2Scaling : 1 / yAxis2.LabelScaling;

            // Connect the Use Offset checkbox to the PlotModel
            if (settings.UseOffset)
            {
                // Checking the box raises CheckedChanged, which enables both value boxes; it is
                // never unchecked here.
                chBoxUseOffset.Checked = settings.UseOffset;  
            }
        }

        /// <summary>
        /// Only builds and localises the controls; model, axes, offset type and delegate stay null,
        /// though the axes can be given through Value1YAxis/Value2YAxis.
        /// </summary>
        public OffsetSettings()
        {
            InitializeComponent();
            UpdateLabels();
        }

        #region Updating GUI and undo functionallity

        /// <summary>
        /// Update the Lables with their textid.
        /// </summary>
        private void UpdateLabels()
        {
            // Replaces the designer's default English texts with repository texts looked up by
            // key.
            okButton.Text = TextRepository.Instance.GetText("_Client.Common.Ok.Text");
            applyButton.Text = TextRepository.Instance.GetText("_Client.Common.Apply.Text");
            cancelButton.Text = TextRepository.Instance.GetText("_Client.Common.Cancel.Text");
            getCursorValuesButton.Text = TextRepository.Instance.GetText("OffsetSettings.getCursorValuesButton.Text");
            chBoxUseOffset.Text =  TextRepository.Instance.GetText("OffsetSettings.ChkBoxUseOffset.Text");
            resetButton.Text = TextRepository.Instance.GetText("_Client.Common.Reset.Text");
            Text = TextRepository.Instance.GetText("OffsetSettings.Caption.Text");
        }

        /// <summary>
        /// Sets the vertical yAxis.
        /// </summary>
        public IYaxis Value1YAxis
        {
            set
            {
                // Only the caption is shown; the unit string appears once the formatter runs on a
                // value.
                yAxis1 = value;
                value1Unit.Text = yAxis1.CaptionText;
            }
        }

        /// <summary>
        /// Sets the Horizontal yAxis.
        /// </summary>
        public IYaxis Value2YAxis
        {
            set
            {
                yAxis2 = value;
                value2Unit.Text = yAxis2.CaptionText;
            }
        }


        /// <summary>
        /// Changes the Checked status of chBoxUseOffset to the UseOffset setting of the plot model.
        /// </summary>
        public void ChangeCheckedStatusOffestChBox()
        {
            // Needs the model from the full constructor; setting Checked also re-runs
            // EnableControls through CheckedChanged.
            chBoxUseOffset.Checked = settings.UseOffset;
        }

        /// <summary>
        /// Change enabled status 
        /// </summary>        
        public void ChangeEnableStatusGetCursorValueButton()
        {
            // Lets the caller re-sync the button after the model's compensation flag changes
            // elsewhere, e.g. after Reset turned it off.
            getCursorValuesButton.Enabled = !settings.SlowRollVectorCompensation;
        }
        #endregion
         #region Update Dialog(Controler) with the new values

        /// <summary>
        /// Stores the dialog values in the plot model and closes the dialog.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            switch (offsetSetting.OffsetSettingType)
            {
                case OffsetSettingsType.SlowRollVectorCompensation:
                    // Single.Epsilon is the smallest positive float, so this stores whenever
                    // compensation is already on or either value is non-zero; both zero with
                    // compensation off leaves the model untouched.
                    if (settings.SlowRollVectorCompensation || (Math.Abs(value1) >= Single.Epsilon || Math.Abs(value2) >= Single.Epsilon))
                    {
                        settings.SlowRollMagnitude = value1;
                        settings.SlowRollPhase = value2;
                        settings.SlowRollVectorCompensation = true;
                    }
                    break;

                // The model's UseOffset follows the checkbox, then the offset is applied or the
                // cursor offset switched off.
                case OffsetSettingsType.ShaftCentrelineEditOffset:
                    // Connect the Use Offset checkbox to the PlotModel
                    settings.UseOffset = chBoxUseOffset.Checked;
                    if (settings.UseOffset)
                        MoveToOffsetPosition();
                    else
                        MoveToOriginalPosition();
                    break;
            }
            // Closes for every offset type; for other types nothing is written.
            Close();
        }

        /// <summary>
        /// Stores the dialog values in the plot model.
        /// </summary>
        private void applyButton_Click(object sender, EventArgs e)
        {
            switch (offsetSetting.OffsetSettingType)
            {
                // Unlike OK, Apply stores even when both values are zero and always turns
                // compensation on.
                case OffsetSettingsType.SlowRollVectorCompensation:
                    settings.SlowRollMagnitude = value1;
                    settings.SlowRollPhase = value2;
                    settings.SlowRollVectorCompensation = true;
                    // Disabled so cursor readings cannot overwrite the values now active in the
                    // model.
                    getCursorValuesButton.Enabled = false;
                    break;
                case OffsetSettingsType.ShaftCentrelineEditOffset:
                    // Connect the Use Offset checkbox to the PlotModel
                    settings.UseOffset = chBoxUseOffset.Checked;
                    if (settings.UseOffset)
                        MoveToOffsetPosition();
                    else
                        MoveToOriginalPosition();
                    break;
            }
       }


        /// <summary>
        /// Cancels the dialog and does not save the changes
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Changes already written by Apply or Reset stay in the model; only unsaved box edits
            // are dropped.
            Close();
        }

        /// <summary>
        /// Retrieves the values from the graph cursors.
        /// </summary>
        private void getCursorValuesButton_Click(object sender, EventArgs e)
        {
            GetCursorValues();
        }

        /// <summary>
        /// Resets the slow roll and vector to zero
        /// </summary>
        private void resetButton_Click(object sender, EventArgs e)
        {
            // Reset writes zeros to the model and turns compensation off at once, without waiting
            // for OK or Apply.
            value1 = 0;
            value2 = 0;
            NorsaVex.Compass.Plot.Common.Formatter.FormatTextBox(value1, yAxis1.UnitText, yAxis1.Meas, out orgValue1String, out unitStringValue1, out value1Scaling);
            NorsaVex.Compass.Plot.Common.Formatter.FormatTextBox(value2, yAxis2.UnitText, yAxis2.Meas, out orgValue2String, out unitStringValue2, out value2Scaling);
            // orgValue strings are refreshed first, so the TextChanged raised here keeps the zeros
            // instead of re-parsing.
            value1TextBox.Text = orgValue1String;
            value2TextBox.Text = orgValue2String;
            settings.SlowRollMagnitude = value1;
            settings.SlowRollPhase = value2;
            settings.SlowRollVectorCompensation = false;
        }

        /// <summary>
        /// Checks the value in the text box 1 if its changed.
        /// </summary>
        private void value1TextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Set true before parsing so a parse exception ends with the flag false through
                // the catch.
                value1OK = true;
                float tmp = float.Parse(value1TextBox.Text, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowExponent);
                // The range test uses the typed number before scaling: "0.0005" and "12000" are
                // rejected, "0" is accepted.
                if (Math.Abs(tmp) > maxValue || (Math.Abs(tmp) < minValue && Math.Abs(tmp) > Single.Epsilon))
                {
                    value1OK = false;
                }

                // Out-of-range text still updates value1; only the flag blocks OK and Apply from
                // storing it.
                if (value1TextBox.Text != orgValue1String)
                {
                    value1 = (float.Parse(value1TextBox.Text, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowExponent)) * (float)value1Scaling;
                }
            }
            catch
            {
                // Empty or non-numeric text, parsed in the current culture, lands here and leaves
                // value1 at its previous value.
                value1OK = false;
            }
            finally
            {
                // Runs on every path so colours and button state always follow the latest flags.
                validate();
            }
        }

        /// <summary>
        /// Checks the value in the text box 2 if its changed.
        /// </summary>
        private void value2TextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (offsetSetting.OffsetSettingType == OffsetSettingsType.SlowRollVectorCompensation)
                {
                    value2OK = true;
                    // Same checks as box 1, but NumberStyles.Float does not accept thousands
                    // separators.
                    float tmp = float.Parse(value2TextBox.Text, System.Globalization.NumberStyles.Float);
                    if (Math.Abs(tmp) > maxValue || (Math.Abs(tmp) < minValue && Math.Abs(tmp) > Single.Epsilon))
                    {
                        value2OK = false;
                    }

                    if (value2TextBox.Text != orgValue2String)
                    {
                        value2 = float.Parse(value2TextBox.Text, System.Globalization.NumberStyles.Float) * (float)value2Scaling;
                    }
                }
                else
                {
                    // Centreline and any other type use the same parse styles as box 1.
                    value2OK = true;
                    float tmp = (float.Parse(value2TextBox.Text, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowExponent));
                    if (Math.Abs(tmp) > maxValue || (Math.Abs(tmp) < minValue && Math.Abs(tmp) > Single.Epsilon))
                    {
                        value2OK = false;
                    }

                    if (value2TextBox.Text != orgValue2String)
                    {
                        value2 = (float.Parse(value2TextBox.Text, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowExponent)) * (float)value2Scaling;
                    }
                }
            }
            catch
            {
                value2OK = false;
            }
            finally
            {
                validate();
            }
        }

        /// <summary>
        /// Formates the valu1 textbox after the validation has been set and its the 
        /// correct data in the value1 textbox.
        /// </summary>
        private void value1TextBox_Leave(object sender, EventArgs e)
        {
            // Only valid entries are reformatted; invalid text is left in place for the user to
            // correct.
            if (value1OK)
            {
                // Refreshes orgValue1String and the scaling, so the TextChanged from the next line
                // keeps value1 unchanged.
                NorsaVex.Compass.Plot.Common.Formatter.FormatTextBox(value1, yAxis1.UnitText, yAxis1.Meas, out orgValue1String, out unitStringValue1, out value1Scaling);
                value1TextBox.Text = orgValue1String;
            }
        }

        /// <summary>
        /// Formates the valu2 textbox after the validation has been set and its the 
        /// correct data in the value2 textbox.
        /// </summary>
        private void value2TextBox_Leave(object sender, EventArgs e)
        {
            if (value2OK)
            {
                NorsaVex.Compass.Plot.Common.Formatter.FormatTextBox(value2, yAxis2.UnitText, yAxis2.Meas, out orgValue2String, out unitStringValue2, out value2Scaling);
                value2TextBox.Text = orgValue2String;
            }
        }

        /// <summary>
        /// Validates both the text boxes with validate the value of the textbox, color coding is also used here.
        /// </summary>
        private void validate()
        {
            setColor(ref value1TextBox, value1OK);
            setColor(ref value2TextBox, value2OK);

            // Both flags must hold, so one bad box blocks OK and Apply for the pair.
            okButton.Enabled = value1OK && value2OK;
            applyButton.Enabled = value1OK && value2OK;
        }

        /// <summary>
        /// Uses the color setter in the textboxs
        /// </summary>
        private void setColor(ref TextBox box, bool ok)
        {
            // Invalid boxes get white text on the CompassColor.Nok background; valid ones return
            // to the window colours.
            box.ForeColor = ok ? Color.Black : Color.White;
            box.BackColor = ok ? System.Drawing.SystemColors.Window : CompassColor.Nok;
        }

        #endregion

        #region private help methods 

        /// <summary>
        /// Enables the value text boxes according to the Use Offset checkbox.
		/// </summary>
        private void chBoxUseOffset_CheckedChanged(object sender, EventArgs e)
        {
            // Toggles only whether the boxes are editable; the model changes on OK or Apply.
            EnableControls(chBoxUseOffset.Checked);
        }

        /// <summary>
        /// Moves the verical and the horizontal offset and user Offset is true.
        /// </summary>
        private void MoveToOffsetPosition()
        {
            // Negation mirrors the constructor, which loaded value1 and value2 from the negated
            // offsets.
            settings.VerticalOffset = value1 * -1f;
            settings.HorizontalOffset = value2 * -1f;
            settings.ShaftCentrelineCursorOffset = true;
        }

        /// <summary>
        /// Moves back to the original position by turning the ShaftCentrelineCursorOffset off
        /// </summary>
        private void MoveToOriginalPosition()
        {
            // The stored offsets are kept; only the flag that applies them is cleared.
            settings.ShaftCentrelineCursorOffset = false;
        }

        /// <summary>
        /// Sets the dialog controls depends on what type of offsettype the form has
        /// </summary>
        private void SetDialogControls()
        {
            // All mode-specific texts and visibility come from the IOffsetSettings object.
            offsetSettingsLabel1.Text = offsetSetting.Label1Text;
            offsetSettingsLabel2.Text = offsetSetting.Label2Text;
            chBoxUseOffset.Visible = offsetSetting.IsOffsetVisible;
            // The Reset button sits in this panel, so hiding the panel also hides Reset.
            resetPanel.Visible = offsetSetting.ResetPanelVisible;
            Text = offsetSetting.Title;
            applyButton.Text = offsetSetting.ApplyText;
        }

        /// <summary>
        /// Enables or disables the 2 value textboxes
        /// </summary>
        private void EnableControls(bool val)
        {
            value1TextBox.Enabled = val;
            value2TextBox.Enabled = val;
        }

        /// <summary>
        /// Gets the cursor values from the shaft centerline plot. 
        /// Uses the cursorValues delegate provided by shaft centreline plot
        /// 
        /// </summary>
        private void GetCursorValues()
        {
            // The delegate must return exactly two readings, vertical then horizontal; any other
            // count leaves the dialog unchanged.
            List<float> values = cursorValues();

            if (values.Count != 2)
            {
                return;
            }

            MeasurementValue firstCursor = new MeasurementValue(values[0]);
            MeasurementValue secondCursor = new MeasurementValue(values[1]);

            // An invalid reading puts the repository's invalid-value text in its box, and
            // TextChanged judges it like any typed entry; value1 is not changed here.
            if (firstCursor.Invalid)
            {
                value1TextBox.Text = TextRepository.Instance.GetText("Plot.InvalidValue.Text");
            }
            if (secondCursor.Invalid)
            {
                value2TextBox.Text = TextRepository.Instance.GetText("Plot.InvalidValue.Text");
            }

            // Each valid cursor value is taken and its box reformatted; an invalid one keeps its marker.
            if (!firstCursor.Invalid)
            {
                // The raw cursor value is taken as is, and orgValue1String is set before Text so
                // TextChanged does not re-parse it.
                value1 = values[0];
                NorsaVex.Compass.Plot.Common.Formatter.FormatTextBox(value1, yAxis1.UnitText, yAxis1.Meas, out orgValue1String, out unitStringValue1, out value1Scaling);
                value1TextBox.Text = orgValue1String;
                // Unlike the constructor, the unit string is shown even when the reading is zero.
                value1Unit.Text = unitStringValue1;
            }
            if (!secondCursor.Invalid)
            {
                value2 = values[1];
                NorsaVex.Compass.Plot.Common.Formatter.FormatTextBox(value2, yAxis2.UnitText, yAxis2.Meas, out orgValue2String, out unitStringValue2, out value2Scaling);
                value2TextBox.Text = orgValue2String;
                value2Unit.Text = unitStringValue2;
            }
        }
        #endregion

        #region Designer code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes container-held components only when called from Dispose, not from the
            // finaliser.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base Form disposes its child controls.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the dialog controls.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OffsetSettings));
            this.okButton = new System.Windows.Forms.Button();
            this.applyButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.getCursorValuesButton = new System.Windows.Forms.Button();
            this.offsetSettingsLabel1 = new System.Windows.Forms.Label();
            this.offsetSettingsLabel2 = new System.Windows.Forms.Label();
            this.value1Unit = new System.Windows.Forms.Label();
            this.value2Unit = new System.Windows.Forms.Label();
            this.value1TextBox = new System.Windows.Forms.TextBox();
            this.value2TextBox = new System.Windows.Forms.TextBox();
            this.chBoxUseOffset = new System.Windows.Forms.CheckBox();
            this.resetPanel = new System.Windows.Forms.Panel();
            this.resetButton = new System.Windows.Forms.Button();
            this.resetPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // applyButton
            // 
            resources.ApplyResources(this.applyButton, "applyButton");
            this.applyButton.Name = "applyButton";
            this.applyButton.Text = "Apply";
            this.applyButton.UseVisualStyleBackColor = true;
            this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // getCursorValuesButton
            // 
            resources.ApplyResources(this.getCursorValuesButton, "getCursorValuesButton");
            this.getCursorValuesButton.Name = "getCursorValuesButton";
            this.getCursorValuesButton.Text = "Get Cursor Values";
            this.getCursorValuesButton.UseVisualStyleBackColor = true;
            this.getCursorValuesButton.Click += new System.EventHandler(this.getCursorValuesButton_Click);
            // 
            // offsetSettingsLabel1
            // 
            resources.ApplyResources(this.offsetSettingsLabel1, "offsetSettingsLabel1");
            this.offsetSettingsLabel1.Name = "offsetSettingsLabel1";
            // 
            // offsetSettingsLabel2
            // 
            resources.ApplyResources(this.offsetSettingsLabel2, "offsetSettingsLabel2");
            this.offsetSettingsLabel2.Name = "offsetSettingsLabel2";
            // 
            // value1Unit
            // 
            resources.ApplyResources(this.value1Unit, "value1Unit");
            this.value1Unit.Name = "value1Unit";
            // 
            // value2Unit
            // 
            resources.ApplyResources(this.value2Unit, "value2Unit");
            this.value2Unit.Name = "value2Unit";
            // 
            // value1TextBox
            // 
            resources.ApplyResources(this.value1TextBox, "value1TextBox");
            this.value1TextBox.Name = "value1TextBox";
            this.value1TextBox.TextChanged += new System.EventHandler(this.value1TextBox_TextChanged);
            this.value1TextBox.Leave += new System.EventHandler(this.value1TextBox_Leave);
            // 
            // value2TextBox
            // 
            resources.ApplyResources(this.value2TextBox, "value2TextBox");
            this.value2TextBox.Name = "value2TextBox";
            this.value2TextBox.TextChanged += new System.EventHandler(this.value2TextBox_TextChanged);
            this.value2TextBox.Leave += new System.EventHandler(this.value2TextBox_Leave);
            // 
            // chBoxUseOffset
            // 
            resources.ApplyResources(this.chBoxUseOffset, "chBoxUseOffset");
            this.chBoxUseOffset.Name = "chBoxUseOffset";
            this.chBoxUseOffset.Text = "Use Offset";
            this.chBoxUseOffset.UseVisualStyleBackColor = true;
            this.chBoxUseOffset.CheckedChanged += new System.EventHandler(this.chBoxUseOffset_CheckedChanged);
            // 
            // resetPanel
            // 
            this.resetPanel.Controls.Add(this.resetButton);
            resources.ApplyResources(this.resetPanel, "resetPanel");
            this.resetPanel.Name = "resetPanel";
            // 
            // resetButton
            // 
            resources.ApplyResources(this.resetButton, "resetButton");
            this.resetButton.Name = "resetButton";
            this.resetButton.Text = "Reset";
            this.resetButton.UseVisualStyleBackColor = true;
            this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
            // 
            // OffsetSettings
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.resetPanel);
            this.Controls.Add(this.chBoxUseOffset);
            this.Controls.Add(this.value2TextBox);
            this.Controls.Add(this.value1TextBox);
            this.Controls.Add(this.value2Unit);
            this.Controls.Add(this.value1Unit);
            this.Controls.Add(this.offsetSettingsLabel2);
            this.Controls.Add(this.offsetSettingsLabel1);
            this.Controls.Add(this.getCursorValuesButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.applyButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OffsetSettings";
            this.Text = "Slow Roll Vector Compensation";
            this.resetPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
