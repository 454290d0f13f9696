namespace NorsaVex.CMM.ControlService
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Measuring state of the CMM as the control service reports it to its clients. The data
    /// contract name and namespace are those the control panel's copy expects.
    /// </summary>
    [DataContract(Name = "MeasStateType", Namespace = "http://schemas.datacontract.org/2004/07/NorsaVex.CMM")]
    public enum MeasStateType
    {
        [EnumMember]
        Undefined = -2,

        [EnumMember]
        Error = -1,

        [EnumMember]
        Stopped = 0,

        [EnumMember]
        Running = 1,

        [EnumMember]
        ServiceStarted = 5,

        [EnumMember]
        ServiceRestarting = 10,

        /// <summary>Stopped by an automatic restart, which starts measuring again.</summary>
        [EnumMember]
        JustRestarting = 11,

        [EnumMember]
        Pending = 100,
    }
}
