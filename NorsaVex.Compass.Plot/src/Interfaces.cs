namespace NorsaVex.Compass.Plot
{
    using Common;
    using System.Collections;
    using System.Collections.Generic;
    using DataModel;
    using DataModel.Plot;
    using Extensions;
    using PlotInternals;

    /// <summary>
    ///  Displaydescription with Curves, Operationplots, Lines, Cursors  
    /// </summary>
    public interface IDisplay  
    {
        // Properties 
        /// <summary>
        /// The x-Axis of the display
        /// </summary>
        IXaxis XAxis { get; set; }

        /// <summary>
        /// the first visible value at X axis (index)
        /// </summary>
        double XFrom { get; set; }

        /// <summary>
        /// the last visible value at X axis (index)
        /// </summary>
        double XTo { get; set; }

        /// <summary>
        /// adds a Driver to the Display
        /// </summary>
        /// <param name="key">is a string which is the Measurement Path Id. If a-channel
        /// appears more than once in a Display, the key is empty ("")</param>
        /// <param name="curs">The Cursor to draw</param>
        /// <param name="handler">The Handler mehtod where the CursorChanged Event should
        /// be connected to. May be null. In that case no behaviour of the related chart
        /// is necessary</param>
        void CursorAdd(string key, ICursor curs, CursorEventHandler handler);

        /// <summary>
        /// Delta cursor counterpart of the overload above.
        /// </summary>
        void CursorAdd(string key, IDeltaCursor curs, DeltaEventHandler handler);

        /// <summary>
        /// Removes the associated Cursor from the display
        /// </summary>
        /// <param name="key">The index on which the cursor was added before</param>
        void CursorRemove(string key);
   
        void Refresh();

        double GetXvalue(double index);

        string GetXLabel(double index);
    }

    /// <summary>
    /// Interface for all Yaxis
    /// </summary>
    public interface IYaxis
    {
        /// <summary>
        /// The Caption 
        /// </summary>
        string CaptionText { get; set; }

        /// <summary>
        /// UnitText
        /// </summary>
        string UnitText { get; set; }

        /// <summary>
        /// UnitText for tooltips and cursorreadout
        /// </summary>
        string UnitTextExtended { get; set; }

        /// <summary>
        /// The color of this Yaxis
        /// </summary>
        System.Drawing.Color CurveColor { get; set; }

        MeasurementPhysicalsEx Units { get; set; }

        /// <summary>
        /// Returns the readout text and color for one point.
        /// </summary>
        CursorString GetCursorReadOut(IScalarPoint point);

        /// <summary>
        /// get the CursorReadOut for all calculations based on band energy formula
        /// </summary>
        /// <param name="point"></param>
        /// <param name="displayUnit"></param>
        /// <returns></returns>
        CursorString GetCursorReadOut(IScalarPoint point, bool displayUnit);

        /// <summary>
        /// get the CursorReadOut for the slope cursor
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <param name="textColor">The Text Color</param>
        /// <returns></returns>
        CursorString GetCursorReadOutAbsolut(IScalarPoint point1, IScalarPoint point2, System.Drawing.Color textColor);

        /// <summary>
        /// Readout for a point without the detector part.
        /// </summary>
        CursorString GetCursorReadOutWithoutDetector(IScalarPoint point);

        bool Log
        {
            get;
            set;
        }

        /// <summary>
        /// The current size of the axis
        /// </summary>
        ScaleSize Size
        {
            get;
            set;
        }

        /// <summary>
        /// Determines wether the size settings are defined by the application or can be definend manually.
        /// (Used for overwriting the default size settings for this axis.
        /// Update of values on change of axis by backdoor [Size value]
        /// </summary>
        bool ManualOverride { get; set; }

        /// <summary>
        /// True when this axis accepts a manual override of its range.
        /// </summary>
        bool CanOverride { get; }

        /// <summary>
        /// Factor applied to label values, set from the engineering unit scaling.
        /// </summary>
        double LabelScaling
        {
            get;
            set;
        }

        /// <summary>
        /// Label step on linear scales. On log scales it is the first decade.
        /// </summary>
        double LabelValue
        {
            get;
            set;
        }

        /// <summary>
        /// List of all labels
        /// </summary>
        IList Labels { get; }

        MeasurementType Meas
        {
            get;
            set;
        }

        /// <summary>
        /// Chart and axis slot this axis prefers.
        /// </summary>
        int PreferedChartYaxis
        {
            get;
            set;
        }

        int PreferedChartIndex
        {
            get;
        }

        /// <summary>
        /// is used by XY drivers to have a fixed sequence of display axis
        /// used by X, Y, Vector and orbit drivers
        /// </summary>
        int DisplayNumber
        {
            get;
            set;
        }

        /// <summary>
        /// True when this vertical axis is drawn horizontally. On a speed axis this keeps the given
        /// range as it is.
        /// </summary>
        bool UsedAsHorizontal
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the format. Used for formatting of Axis-Labels and Cursordata.
        /// 0: 0 decimal places
        /// 1: 1 decimal place
        /// .
        /// .
        /// .
        /// 5: 5 decimal places
        /// </summary>
        int Format
        {
            get;
            set;
        }

        /// <summary>
        /// True if compensated value is used
        /// </summary>
        bool Compensated
        {
            get;
            set;
        }

        /// <summary>
        /// When false, compensated readout values below zero are shown as invalid.
        /// </summary>
        bool AllowNegativeValues
        {
            get;
        }

        /// <summary>
        /// Copies settings from another axis.
        /// </summary>
        void CopyFrom(IYaxis copy);

        /// <summary>
        /// Formats a difference between two values, which can use a different format from single
        /// values.
        /// </summary>
        string FormattedDiff(double val, string unit);

        bool Visible
        {
            get;
            set;
        }
    }

   
    /// <summary>
    /// Interface for all Cursors with a reference to a Curve in a Pane (Cursor3DWaterEventHandler)
    /// </summary>
    public interface ICursor3DWater
    {
        /// <summary>
        /// Raised when the waterfall cursor moves.
        /// </summary>
        event Cursor3DWaterEventHandler Cursor3DWaterChanged;

        // Methods
        void WriteLine(System.Drawing.Color col, int index, string text);
        void Clear();
        void Refresh(double pos, int serie, bool notify);
        string CaptionText
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Common interface for all cursors
    /// </summary>
    public interface ICursor
    {
        event CursorEventHandler CursorChanged;

        void WriteLine(System.Drawing.Color col, int index, string text);
        
        void Clear();

        /// <summary>
        /// The notify flag decides whether listeners hear about the move.
        /// </summary>
        void Refresh(double pos, bool notify);
        
        /// <summary>
        /// The captionText to be displayed inside the cursor label
        /// </summary>
        string CaptionText
        {
            get;
            set;
        }

    }

    /// <summary>
    /// Diff Cursor implements the IDeltaDiffCursor
    /// </summary>
    public interface IDeltaDiffCursor
    {
        event DeltaDiffEventHandler DeltaDiffChanged;

        // Methods
        void Clear();
        /// <summary>
        /// The first selected flag tells which end of the pair is active.
        /// </summary>
        void Refresh(double pos, double delta, bool firstSelected, bool notify);
        void WriteLine(System.Drawing.Color col,  int index,  string text);
    }

    public interface ISidebandCursor
    {
        event SidebandEventHandler SidebandChanged;

        void Clear();
        /// <summary>
        /// Position of the center line and spacing of the sidebands.
        /// </summary>
        void Refresh(double pos, double delta, bool notify);
        void WriteLine(System.Drawing.Color col, int index, string text);
    }

     public interface ITrendCursor
     {
        event TrendEventHandler TrendChanged;

        void Clear();
        void Refresh(double pos, double delta, bool firstSelected, bool notify);
        void WriteLine(System.Drawing.Color col, int index, string text);

     }

    /// <summary>
    /// Implements a Delta Cursor
    /// </summary>
    public interface IDeltaCursor
    {
        // Events
        event DeltaEventHandler DeltaChanged;

        // Properties
        /// <summary>
        /// The captionText to be displayed inside the cursor label
        /// </summary>
        string CaptionText
        {
            get;
            set;
        }

        /// <summary>
        /// Start and end positions of the delta range.
        /// </summary>
        double From
        {
            get;
            set;
        }

        double To
        {
            get;
            set;
        }

        void Clear();
    }

    /// <summary>
    /// Interface for all Plots
    /// </summary>
    public interface IScalarPlot
    {
        IScalarData Data { get; set; }
        IYaxis Axis { get; set; }
        ILimits Limits { get; set; }
        bool ShowLimits { get; set; }
        bool ShowSnapShot { get; set; }
        IScalarReference RefPlot { get; set; }
        /// <summary>
        /// Depth axes add a blank label when a plot is not displayable.
        /// </summary>
        bool Displayable { get; set; }
        PlotExtension SelectorNode { get; set; }

        /// <summary>
        /// Determines wether the size settings are defined by the application or can be definend manually.
        /// (Used for overwriting the default size settings for this axis.
        /// </summary>
        bool ManualOverride
        {
            get;
            set;
        }

        /// <summary>
        /// The scale bounds used when the manual override is set.
        /// </summary>
        double ScaleMax
        {
            get;
            set;
        }

        double ScaleMin
        {
            get;
            set;
        }

        /// <summary>
        /// Determines if the plot belongs to the operation conditions
        /// </summary>
        bool IsOperatingCondition
        {
            get;
            set;
        }

        bool IsConstraint
        {
            get; 
            set;        
        }

        bool IsUsedForInterpolation
        {
            get;
            set;             
        }

        /// <summary>
        /// Range bounds of the plot.
        /// </summary>
        double RangeMax
        {
            get;
            set;
        }

        double RangeMin
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Combines orbit and scalar plots with segment and pole data.
    /// </summary>
    public interface ISegPlot : IOrbitPlot, IScalarPlot
    {
        SingleSegData SingleSeg
        {
            get;
            set;
        }

        ILimits ArrayLimits
        {
            get;
            set;
        }

        List<SensorInfo> VisibleSensors 
        {
            get; 
            set;               
        }

        /// <summary>
        /// Pole and sensor index bounds for the segments on display.
        /// </summary>
        int MinPoleIndex
        {
            get;
            set;
        }

        int MaxPoleIndex
        {
            get;
            set;
        }

        int MaxSensIndex
        {
            get;
            set;
        }

        int MinSensorIndex
        {
            get;
            set;
        }

        bool ShowProfileLimits
        {
            get;
            set;
        }

        bool IsPoleNumberClockwise
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Interface for all Orbits
    /// </summary>
    public interface IOrbitPlot : IScalarPlot
    {
        /// <summary>
        /// Separate axes for the two channels of an orbit.
        /// </summary>
        IYaxis YaxisXChannel
        {
            get;
            set;
        }

        IYaxis YaxisYChannel
        {
            get;
            set;
        }

        /// <summary>
        /// Manual override and scale bounds for the X channel.
        /// </summary>
        bool XChManualOverride
        {
            get;
            set;
        }

        double XChScaleMax
        {
            get;
            set;
        }

        double XChScaleMin
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Interface for all Z-axes
    /// </summary>
    public interface IZaxis
    {
        IList Labels
        {
            get;
        }

        /// <summary>
        /// Each call adds one label, so labels follow the order in which plots are added.
        /// </summary>
        void Add(IScalarPlot plot);
    }

    /// <summary>
    /// interface for the xAxis  
    /// </summary>
    public interface IXaxis  
    {
        // Properties 
        string CaptionText { get; set; }
        string UnitText { get; set; }
        /// <summary>
        /// can be used to get the caption for a title bar or bottomlabel
        /// </summary>
        string PhysicalParameter { get; set; }
        /// <summary>
        /// Number of points on the plot.
        /// </summary>
        int PlotPoints { get; set; }
        int FirstLabel { get; }

        int FirstLabelX
        {
            get;
            set;
        }

        /// <summary>
        /// Label spacing and count along the axis.
        /// </summary>
        double LabelStep { get; }
        int LabelsOnAxis { get; }
        bool HZRatherThanCPM { get; set; }
        NorsaVex.Compass.DataModel.Plot.Xtype Id { get; set; }

        /// <summary>
        /// Factor by which the points are reduced.
        /// </summary>
        int ReductionFactor
        {
            get;
            set;
        }

        /// <summary>
        /// points to the horizontal Y-axis out of a collection of all Y-axis
        /// </summary>
        IYaxis YAxisHorizontal
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the X-label value for the data point
        /// </summary>
        /// <param name="data">A timedata value</param>
        string GetXLabel(double data);

        IList GetXLabels(IScalarData data);

        /// <summary>
        /// Factor used on log scaled X axes.
        /// </summary>
        double LogFactor
        {
            get;
        }

        int StartIndex
        {
            get;
            set;
        }

        int MaxIndex
        {
            get;
        }

        /// <summary>
        /// Number of steps to calculate.
        /// </summary>
        int Steps
        {
            get;
        }

        /// <summary>
        /// The number of spectrum pins
        /// </summary>
        int SpectrumPins
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the number of points per Pin.
        /// </summary>
        int PointsPerSpectrumPin
        {
            get;
        }
        
        /// <summary>
        /// Angle at which X labels are drawn.
        /// </summary>
        short LabelAngle
        {
            get;
        }

    }



    /// <summary>
    /// Sets or gets the settings for the measage box caption and offset
    /// </summary>
    public interface IOffsetSettings
    {
        /// <summary>
        /// Gets the title of the dialog
        /// </summary>
        string Title
        {
            get;
        }

        /// <summary>
        /// Gets the text for the label above the first textbox
        /// </summary>
        string Label1Text
        {
            get;
        }

        /// <summary>
        /// Gets the text for the label above the second textbox
        /// </summary>
        string Label2Text
        {
            get;
        }

        /// <summary>
        /// Gets a value indicating whether to show the second textbox and associated Label
        /// </summary>
        bool IsOffsetVisible
        {
            get;
        }

        /// <summary>
        /// Gets a value indicating whether to show the Reset Slow Roll Vector to raw values Panel.
        /// </summary>
        bool ResetPanelVisible
        {
            get;
        }

        /// <summary>
        /// Gets the offset setting type.
        /// </summary>
        OffsetSettingsType OffsetSettingType
        {
            get;
        }

        /// <summary>
        /// Gets the text displayed on the Apply button.
        /// </summary>
        string ApplyText
        {
            get;
        }
    }

    /// <summary>
    /// Reference data together with its axis settings and source element.
    /// </summary>
    public interface IScalarReference
    {
        IScalarData ReferenceData { get; set; }
        IYaxis ReferenceSettings { get; set; }
        ITreeElement ReferenceMeas { get; set; }
    }

    public interface IHarmoCursor
    {
        event HarmonicEventHandler HarmoChanged;
        void WriteLine(System.Drawing.Color col, int index, string text);
        void Clear();
        void Refresh(double pos, bool notify);
    }

    public interface IuiCursor
    {
        // the Cursor changed its position
        event CursorEventHandler CursorChanged;

        /// <summary>
        /// Pin the cursor is on, and whether it is being dragged.
        /// </summary>
        PhysicalPin Pin { get; }
        bool IsMoving { get; }
        /// <summary>
        /// Hit test against a pixel position.
        /// </summary>
        bool IsNear(int pixel);
        bool KeyCursor { set; }

        /// <summary>
        /// sets the name of the hosted cursor
        /// </summary>
        string Name
        {
            get;
            set;
        }

        // get the portal cursors position after binding
        int InitCursor(double position);

        /// <summary>
        /// Moves the cursor to a position and, if the notify flag is set, raises CursorChanged.
        /// </summary>
        void RefreshCursor(double initPos, bool notify);

        void RemoveCursor();

        // proxies for mousehandling from the hosted cursor
        void WriteLine(System.Drawing.Color col, int index, string text);
        /// <summary>
        /// These receive the chart's mouse and key events on behalf of the hosted cursor.
        /// </summary>
        void chart_MouseLeave(object sender, System.EventArgs e);
        void chart_MouseMove(object sender, ChartFX.WinForms.HitTestEventArgs e);
        void chart_MouseDown(object sender, ChartFX.WinForms.HitTestEventArgs e);
        void chart_MouseUp(object sender, ChartFX.WinForms.HitTestEventArgs e);
        void chart_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e);
        void chart_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e);
    }

    public interface ICurve
    {
        /// <summary>
        /// Settings of the curve.
        /// </summary>
        PlotSerieSettingEx Setup { get; }
    }

    public interface ILine
    {
        /// <summary>
        /// Settings of a horizontal line at a fixed Y value.
        /// </summary>
        ConstantYLineSetting setup { get; }
    }

    public interface IPane
    {
        /// <summary>
        /// Settings of the pane.
        /// </summary>
        PaneSetting PaneSetup { get; }
    }

}
