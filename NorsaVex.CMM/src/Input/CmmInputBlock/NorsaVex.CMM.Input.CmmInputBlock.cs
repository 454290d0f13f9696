namespace NorsaVex.CMM.Input.CmmInputBlock {
    using NorsaVex.Compass.OpcXmlClientLib;

    /// <summary>
    /// Wraps one OPC group on a server; URL, GroupName and Server should be set before Connect is
    /// called.
    /// </summary>
    public interface IOpcDirectAccess {
        string URL { get; set; }
        string GroupName { get; set; }
        /// <summary>
        /// Property represents server opc device updaterate
        /// </summary>
        int DeviceUpdateRate { get; set; }
        /// <summary>
        /// An item's value change is reported only when it exceeds this absolute amount.
        /// </summary>
        double DeadbandAbsolute { get; set; }
        DAClient Server { get; set; }
        InputBlockList GroupBlocks { get; set; }
        /// <summary>
        /// Method allows us to connect device
        /// </summary>
        bool Connect();
        void Disconnect();
        /// <summary>
        /// Method is invoked when blocks are ready
        /// </summary>
        void AddItems(InputBlockList blocks);
        /// <summary>
        /// deadband here is for this item only, while DeadbandAbsolute applies to the group.
        /// </summary>
        void AddItem(string name, double deadband);
        event OpcDirectAccess.DataEventHandler DataUpdate;
        event OpcDirectAccess.OpcStateChangedHandler OpcStateChanged;
        bool Activate();
        void Deactivate();
        /// <summary>
        /// Connects to the group named by GroupName on the connected server.
        /// </summary>
        bool ConnectToGroup();
    }
}
