namespace NorsaVex.CompassCore.DataCollectorFacade.DataModel
{
    /// <summary>State of a server connection.</summary>
    public enum ConnectionState
    {
        CONNECTED, Connecting, DISCONNECTED, Disconnected, Disconnecting, FAILEDHELLO, GoingOffline, GoneOffline, INSUFFICIENT_LICENSE, Initialized, Invalid, NoLicense, NotSupported, OFFLINE, OPC_CONNECTED, Offline, OldVersion, Online, Open, Opened, Reconnecting, Synchronizing, VERSION_TOO_OLD,
        // A backend connection that answers: the data collector's connector says Online, the data model asks for Connected.
        Connected = Online
    }

    /// <summary>Kind of a connection held by the connection service.</summary>
    public enum ConnectorType
    {
        Device, GlobalSync, Preference, Remote, Setup, SetupService, Standard, System,
        // The names the data model (007) checks a backend server connection under; the data collector (006) gives it System.
        CVM = System, Compass = System, LocalHost = System, Plant = System, Plot = System, ServerConnection = System, SystemConnector = System
    }

    /// <summary>What a cache handler or a subscription asks a connection for.</summary>
    public enum ConnectionRequestType
    {
        AlarmStatus, AmplitudePhaseConnector, Ancestor, Ancestors, ChannelState, CheckForUpdates, Compass, ConnectedToNode, DirectMeasurement, LastDayHistory, LastHourHistory, LastMeasTime, LastMeasurements, LastSpectrum, Limits, LiveTraffic, MeasPhysics, Messaging, MoDInformation, MveTags, NodeLabel, OnlineDetails, OnlineLimits, Ping, PingLogView, PingServer, PlantTreeElement, RecordMeasurementSpectrum, RequestAndUpdateContinuous, RequestAndUpdateNonContinuous, ScalarLimit, ScalarLimits, Scallarlimit, SetSetupState, SpectrumLimit, SpectrumLimits, SpectrumMeasurement, SpectrumMetadata, Spectrumlimit, Subscribe_Messages, TrafficLight, Tree, TreeNode
    }

    /// <summary>What a query sent through the connection service asks for.</summary>
    public enum ConnectionQueryType
    {
        ChannelDetails, ChildTreeElements, Children, ConfigServer, DataConverterParentTreeElement, DataConverterTreeElementNodeType, DecodedSetupChannel, Details, FREE_QUERY, FullTree, GetNodeType, GetOnline, GetParent, MEASUREMENTS, Measurements, NodeDetailSource, NodeKeyParentList, NodeSetupSource, NodeSource, NodeType, NodeTypeId, ONLINE, OnlineMeasurement, OnlineNodekey, Parent, ParentList, ParentSource, ParentTreeElementDetails, Plot, Query_Node_Type, RegisterMeasurementFromChannel, SetupBaseDetails, SetupMeasurementDetails, SetupNode, SetupResourceKey, Tacho, TachoUsedByMeasurement, Verify, WithParents
    }

    /// <summary>How a connection answers a query.</summary>
    public enum ServerQueryAction
    {
        BASICS_FROM_KEY, DoNoWai, Find, GET_CHANNEL_SETUP_ORDERS, GET_SETUP_DATA_ALL, Get, LinkedNodeKeyQuery, MeasurementLink, NONE, NodeKeyContainerQuery, None, ONLINE_BASICS_FROM_KEY, Refresh, Remove, Set, Special, TryGet, UpdateIfRemote, Verify, VerifyContainer, none
    }

    /// <summary>What a command sent through the connection service does.</summary>
    public enum ServerCommandType
    {
        AddRegistration, CmdSendServerMessage, DeletePreference, GetAlarms, GetNotes, GetPreference, Initialize, Ping, PingNode, Prefetch, Pull, Push, PushAll, PushCurrent, Reload, SavePreference, SendToConnection, SendToServer, SimpleRequest, SimpleRequestWithResponse, Stop, Sync, System, These, UpdateSync, ValueRead, Void
    }

    /// <summary>Which plot data a PlotDataCommand asks for.</summary>
    public enum PlotRequestType
    {
        DcPlot, DiPlot, MST, OnlineSpectrum, Orbit, RuCdInfo, SegData, SpectrumPlot, SpectrumTime, Trend,
        // The names the data model's plot providers ask under (007) for what the data collector answers (006).
        Digital = DiPlot, Dut = DcPlot, MachineState = MST, Profile = Orbit, ScalarData = Trend, SegmentedMeasurement = SegData,
        Spectrum = SpectrumPlot, RusSpectrum = RuCdInfo
    }
}
