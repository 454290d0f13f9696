using System.Windows.Forms;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// Extended collection change event delegate.
    /// </summary>
    public delegate void ExtendedCollectionChangeEventHandler(object sender, CLExtendedCollectionChangeEventArgs e);

    /// <summary>
    /// Layout change event delegate.
    /// </summary>
    public delegate void LayoutChangedEventHandler(object sender, CLLayoutBase layout);

    /// <summary>
    /// Parameter value change event delegate.
    /// </summary>
    public delegate void ParameterValueChangedEventHandler(object sender, CLParameterBase param);

    /// <summary>
    /// Plant saved event delegate.
    /// </summary>
    public delegate void PlantSavedEventHandler(CLPlant sender, bool toServer);

    /// <summary>
    /// Alarm status change event delegate.
    /// </summary>
    public delegate void StatusChangedEventHandler(object sender, EAlarmStates status);

    /// <summary>
    /// Message box request event delegate.
    /// </summary>
    public delegate DialogResult UIMessageBoxEventHandler(CLElementBase sender, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
}
