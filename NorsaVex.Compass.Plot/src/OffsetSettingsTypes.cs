namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// The offset dialog as the vector (Bode) plot uses it: the slow-roll vector (magnitude and
    /// phase) to subtract from the data.
    /// </summary>
    public class VectorBodeOffsetSettings : IOffsetSettings
    {
        public string Title { get { return TextRepository.Instance.GetText("Plot.SlowRollCompensationDialog.Text"); } }
        public string Label1Text { get { return "Magnitude"; } }
        public string Label2Text { get { return "Phase"; } }
        public bool IsOffsetVisible { get { return false; } }
        public bool ResetPanelVisible { get { return true; } }
        public OffsetSettingsType OffsetSettingType { get { return OffsetSettingsType.SlowRollVectorCompensation; } }
        public string ApplyText { get { return TextRepository.Instance.GetText("_Client.Common.Apply.Text"); } }
    }

    /// <summary>
    /// The offset dialog as the shaft centreline plot uses it: the vertical and horizontal offset
    /// of the centreline, with the use-offset check box.
    /// </summary>
    public class ShaftCentrelineOffsetSettings : IOffsetSettings
    {
        public string Title { get { return TextRepository.Instance.GetText("Plot.ShaftCenterlineEditOffset.Text"); } }
        public string Label1Text { get { return "Vertical offset"; } }
        public string Label2Text { get { return "Horizontal offset"; } }
        public bool IsOffsetVisible { get { return true; } }
        public bool ResetPanelVisible { get { return false; } }
        public OffsetSettingsType OffsetSettingType { get { return OffsetSettingsType.ShaftCentrelineEditOffset; } }
        public string ApplyText { get { return TextRepository.Instance.GetText("_Client.Common.Apply.Text"); } }
    }
}
