using System;
using System.Collections;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.Plugin
{
    /// <summary>The shell's plant tree view.</summary>
    public interface ITreeViewService : IPluginService
    {
        GenericTreeElement SelectedNode { get; set; }

        GenericTreeElementCollection NodeCollection { get; }

        /// <summary>Adds a node for key under parent (the top level when parent is null).</summary>
        void InsertNode(NodeKey parent, NodeKey key, int imageIndex);

        void UpdateNode(NodeKey key, int imageIndex, string text);

        /// <summary>Takes the node of key, with the nodes under it, out of the tree.</summary>
        void RemoveNode(NodeKey key);
    }

    /// <summary>The context menu of the tree view: plug-ins add items to its sub-menus when it opens.</summary>
    public interface ITreeNodeContextMenuService : IPluginService
    {
        void RegisterSubMenuItemHandler(string subMenuName, EventHandler<EventArgs<ToolStripMenuItemEx>> handler);

        void UnRegisterSubMenuItemHandler(string subMenuName, EventHandler<EventArgs<ToolStripMenuItemEx>> handler);

        /// <summary>The tree node the context menu was opened on.</summary>
        object GetContextObject();
    }

    public enum SerializationContext
    {
        None,
        ServerSerialization,
        PluginSerialization
    }

    /// <summary>The element selected in the tree, and the one selected before it.</summary>
    public interface ISelectedNodeService : IPluginService
    {
        object SelectedElement { get; }

        object PreviousSelectedElement { get; }

        SerializationContext SerializationContext { get; }
    }

    /// <summary>The logged-in user.</summary>
    public interface IUserService : IPluginService
    {
        event GlobalDelegates.SimpleDelegate NewUserLoggedIn;

        event GlobalDelegates.SimpleDelegate BeforeCVMSwitching;

        string LoginUserName { get; }

        bool AlreadyLoggedIn { get; }

        bool HasPermission(GlobalEnum.CompassPermissions permission);
    }

    public interface IHelpService : IPluginService
    {
        string GetInstalledClientVersion();
    }

    public interface IWorkSpaceService : IPluginService { }

    public interface IAnalyzerLightRequestService : IPluginService { }

    /// <summary>Online spectra measured by a rack's analyzer.</summary>
    public interface IAnalyzerLightService : IPluginService
    {
        IAnalyzerLightServer CreateAnalyzerLightServer();
    }

    /// <summary>Stores the preferences of the users; objects that keep preferences attach to it.</summary>
    public interface IPreferenceService : IPluginService
    {
        event EventHandler RestoreBeginEvent;

        event EventHandler RestoreEndEvent;

        /// <summary>Version of the preference format; saved objects carry it.</summary>
        int CurrentPreferenceVersion { get; }

        void Attach(NorsaVex.Compass.UserPreference.IGotPreferences subscriber);

        /// <summary>Restores the preferences of the user now logged in (every attached object restores its own).</summary>
        void RestoreUserPreferences();

        /// <summary>Removes the configuration file of a CMM (of database on server) that the setup no longer holds.</summary>
        void RemoveCMMConfig(string server, string database, string cmmName);

        /// <summary>Lets objects of type (generated proxy types that are not serializable) be saved in preferences.</summary>
        void RegisterSerializationSurrogate(Type type);

        /// <summary>Saves obj under name in the preferences of who (on server; empty for all servers).</summary>
        bool SaveObjectToPreference(object obj, string name, GlobalEnum.PreferenceSettings who, string server);

        /// <summary>Removes what is saved under name in the preferences of who (on server).</summary>
        void DeletePreference(string name, GlobalEnum.PreferenceSettings who, string server);

        /// <summary>Loads the object saved under name into obj; defaultObject when there is none.</summary>
        bool GetObjectFromPreference(ref object obj, string name, ref object defaultObject, GlobalEnum.PreferenceSettings who, string server);

        /// <summary>As SaveObjectToPreference, in the preferences kept on this machine.</summary>
        bool SaveObjectToLocalPreference(object obj, string name, GlobalEnum.PreferenceSettings who, string server);

        bool GetObjectFromLocalPreference(ref object obj, string name, ref object defaultObject, GlobalEnum.PreferenceSettings who, string server);
    }

    /// <summary>The licences of the optional analyzer modules.</summary>
    public interface IAOLManagerService : IPluginService
    {
        bool IsOemLicense(int module);

        bool IsFullLicense(int module);

        DateTime ExpiryDate(int module);
    }

    /// <summary>The plant nodes of the data model (published by 007's PlantNodeService).</summary>
    public interface INodeService : IPluginService
    {
        ICommonTreeElement GetFromObject(object NodeObject);

        object GetCashedTreeElement(NodeKey key);

        ArrayList GetServerDatabaseList();

        void RegisterNode(object Element);

        bool IsVc6000(object NodeObject);

        MachineStateDefinition[] GetMachineStateDefinitions(string server);
    }
}

namespace NorsaVex.Compass.UserPreference
{
    /// <summary>An object that saves and restores its own preferences when the preference service asks.</summary>
    public interface IGotPreferences
    {
        bool SaveMyPreferences(GlobalEnum.PreferenceSettings what);

        bool RestoreMyPreferences();

        bool RestoreMyGlobalSettings();
    }
}

namespace NorsaVex.Compass.Setup
{
    /// <summary>The setup facade (published by 011's CompassSetupService).</summary>
    public interface ISetupService : NorsaVex.Compass.Plugin.IPluginService
    {
        event EventHandler ShowGrid;

        event EventHandler ShowProperty;

        event EventHandler UpdateTree;

        event EventHandler Changed;

        bool Save(NodeKey key);

        void LocalLoad(NodeKey key);

        void RemoteCommit(NodeKey key);

        void RemoteCommitChannel(NodeKey key);

        void RemoteLoadMeas(NodeKey key);

        DynamicSetupLimits RemoteLoadGeneric(NodeKey key);

        void Commit(NodeKey key);

        void Delete(NodeKey key);

        void HandleProperty(NodeKey key);

        void HandleResource(NodeKey key);
    }

    public delegate void SetupChangedDelegate(ICommonTreeElement[] list, GlobalEnum.SetupChangeType changeType);

    public delegate void PlantNameChangeDelegate(string oldName, string newName);

    /// <summary>The setup model loaded in the client (the setup editor's), as the online model asks it.</summary>
    public interface ISetupModelService : NorsaVex.Compass.Plugin.IPluginService
    {
        event SetupChangedDelegate SetupChanged;

        event GlobalDelegates.DelegateForNodeKey SetupStateChanged;

        event PlantNameChangeDelegate RequestChangePlantName;

        bool ElementExists(NodeKey key);

        SetupBaseDetails GetDetails(NodeKey key);

        ICommonTreeElement[] GetChilds(NodeKey key);

        ICommonTreeElement GetParent(NodeKey key);

        NodeType GetType(NodeKey key);

        string GetConnectedTacho(NodeKey key);

        ICommonTreeElement[] SearchNodesByName(string searchString);

        void CheckDevice(NodeKey key);

        void UpdateTraficState(NodeKey key, NodeState state);

        void UpdateMachineState(NodeKey key, MachineStateDefinition definition);

        /// <summary>The machine-state dependent limits of a measurement from its generic setup parameters (the setup server's GenParameter[]).</summary>
        DynamicSetupLimits ConvertDynamicLimits(NodeKey key, object[] genericViewParameters);
    }

    /// <summary>The setup database of the client: opening, saving and closing plants.</summary>
    public interface ISetupModelDbService : NorsaVex.Compass.Plugin.IPluginService
    {
        event EventHandler RequestOpenPlant;

        event EventHandler RequestNewConnection;

        event GlobalDelegates.DelegateForNodeKey SetupSaved;

        event GlobalDelegates.DelegateForNodeKey RequestClosingPlant;

        event GlobalDelegates.DelegateSetupToViewMode RequestClosePlant;

        void CloseDB(GlobalEnum.SetupCloseContext context);

        void SaveArrayLimit(NodeKey key);
    }

    public interface ISetupHandler : NorsaVex.Compass.Plugin.IPluginService { }
}

namespace NorsaVex.CompassCore.DataCollectorFacade.Interfaces
{
    /// <summary>Details of the measurements the client adds online (published by 007's OnlineMeasurementSetup).</summary>
    public interface IOnlineMeasurementSetup : NorsaVex.Compass.Plugin.IPluginService
    {
        SetupMeasurementDetails GetOnlineMeasurementDetails(NodeKey key, NodeType type);
    }
}
