using System;
using System.Windows.Forms;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.GlobalEnum
{
    // The enumerations shared by the plug-ins; callers write GlobalEnum.PreferenceSettings.User,
    // and some import the namespace (using NorsaVex.Compass.GlobalEnum).

    /// <summary>How the setup changed (raised by the setup model to the online model).</summary>
    public enum SetupChangeType
    {
        Add, Delete, Modify, Update, UpdateMState, ShowServerLog,
        ADD = Add, DELETE = Delete, UPDATE = Update, UPDATEMSTATE = UpdateMState
    }

    /// <summary>Which preferences are meant: those of the current user, the personal or the superuser's.</summary>
    public enum PreferenceSettings
    {
        CurrentUser, User, Superuser, SavePersonal, PersonalSettings, UserPreferences, V_personalSetting
    }

    /// <summary>Why a setup is closed.</summary>
    public enum SetupCloseContext
    {
        Normal, CvmSwitching
    }

    /// <summary>What a user may do.</summary>
    public enum CompassPermissions
    {
        SaveGlobalSettings, PlotsEditGlobalSettings, GLOBAL_SETTINGS_MODIFY
    }
}

namespace NorsaVex.Compass
{
    /// <summary>Delegates shared by the plug-ins.</summary>
    public static class GlobalDelegates
    {
        public delegate void SimpleDelegate();

        public delegate void ObjectDelegate(object obj);

        public delegate void DelegateForNodeKey(NodeKey key);

        public delegate void CacheObjectDelegate(Type type, object data, object context);

        public delegate void RestoreWindowEventHandler(object sender, string persistName);

        public delegate void DelegateSetupToViewMode(NodeKey key);

        /// <summary>Runs call on the UI thread (GlobalSettings.ThreadTransferChannel) and waits for it.</summary>
        public static void InvokeCall(SimpleDelegate call)
        {
            Control channel = GlobalSettings.ThreadTransferChannel;
            if (channel != null && channel.InvokeRequired)
            {
                channel.Invoke(call);
            }
            else
            {
                call();
            }
        }
    }
}
