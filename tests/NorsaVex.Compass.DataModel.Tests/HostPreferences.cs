using System;
using System.Collections;
using NorsaVex.Compass.Plugin;
using NorsaVex.Compass.UserPreference;

namespace NorsaVex.Compass.DataModel.Tests
{
    /// <summary>
    /// Test fixture standing in for the shell's preference service (not in this repository), which the
    /// data model's log view subscribes to at Start: nothing saved, nothing restored.
    /// </summary>
    public class HostPreferences : IPluginAdaptor, Subsystem.ISubSystemServices, IPreferenceService
    {
        public IPluginHost PluginHost { get; set; }
        public string PluginType => GetType().FullName;
        public string PluginName => "Preferences";
        public string Name => PluginName;
        public string Description => PluginName;
        public string ServiceType => typeof(IPreferenceService).FullName;
        public void OnLoad() { }
        public void OnUnLoad() { }
        public ArrayList SubSystemServices => new ArrayList { ServiceType };
        public IPluginService GetServiceObject(string serviceName) => serviceName == ServiceType ? this : null;

        public event EventHandler RestoreBeginEvent;
        public event EventHandler RestoreEndEvent;
        public int CurrentPreferenceVersion => 1;
        public void Attach(IGotPreferences subscriber) { }
        public void RestoreUserPreferences() { }
        public void RemoveCMMConfig(string server, string database, string cmmName) { }
        public void RegisterSerializationSurrogate(Type type) { }
        public bool SaveObjectToPreference(object obj, string name, GlobalEnum.PreferenceSettings who, string server) => false;
        public void DeletePreference(string name, GlobalEnum.PreferenceSettings who, string server) { }
        public bool GetObjectFromPreference(ref object obj, string name, ref object defaultObject, GlobalEnum.PreferenceSettings who, string server) => false;
        public bool SaveObjectToLocalPreference(object obj, string name, GlobalEnum.PreferenceSettings who, string server) => false;
        public bool GetObjectFromLocalPreference(ref object obj, string name, ref object defaultObject, GlobalEnum.PreferenceSettings who, string server) => false;
    }
}
