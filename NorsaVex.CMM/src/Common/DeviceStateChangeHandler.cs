namespace NorsaVex.CMM.Common
{
    /// <summary>
    /// Handler of a change of a server connection state.
    /// </summary>
    public delegate void DeviceStateChangeHandler(object sender, ServerConnectionStateChangeEventArgs e);
}
