namespace NorsaVex.CMM.ControlPanel
{
    using System;

    /// <summary>
    /// Delegate signals that the measuring state of the CMM has changed. This
    /// may mean the state running/stopped changed, or the measuring mode,
    /// numbers of measurements to perform etc.
    /// </summary>
    public delegate void CmmChanged();

    /// <summary>
    /// Signals that a connection check against the CMM succeeded, as distinct from a change of
    /// measuring state.
    /// </summary>
    public delegate void CmmCheckSuccessfull();

    /// <summary>
    /// Start or stop request state of measuring; only the two values exist, no pending or error
    /// state.
    /// </summary>
    enum EMeasStartStopState
    {
        Started,
        Stopped,
    }

    /// <summary>
    /// Ping updated.
    /// </summary>
    public delegate void PingChanged();

    /// <summary>
    /// Ping successful.
    /// </summary>
    public delegate void PingSuccessful();
}
