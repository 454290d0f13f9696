using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.Setup.DataModel
{
    /// <summary>
    /// Handler of SetupCache notifications: the key of the entry that was inserted, changed or removed.
    /// </summary>
    public delegate void DelegateForCacheKey(CacheKey cacheKey);

    /// <summary>
    /// Raised by PropertyHolder and FieldHolder after a value is set.
    /// </summary>
    public delegate void ChangeHandler();

    /// <summary>
    /// A setup data provider: loads one node's data from the setup server (or the local setup
    /// service), keeps it in SetupCache, saves it locally and refreshes the original copy.
    /// </summary>
    public interface IProvider
    {
        NodeKey Key { get; }

        bool IsLoaded { get; }

        void DoSRequest(bool fromserver);

        void Update();

        bool OrgUpdate();

        void Register(DelegateForNodeKey handler);

        void Unregister();
    }

    /// <summary>
    /// Outcome of preparing a commit: the server database is ready, or why it is not.
    /// </summary>
    public enum CommitState
    {
        Unavailable,
        ServerConnected,
        DatabaseReady,
        AlreadyExist,
        NoLicense
    }

    /// <summary>
    /// Where setups are loaded from and saved to: the setup server (connected or not) or this PC only
    /// (safety systems).
    /// </summary>
    public enum SetupServerStatus
    {
        ServerModeUnConnected,
        ServerModeConnected,
        PCMode
    }
}
