/*
 * Stores and loads a user's settings objects. Each object becomes a base64 string of
 * BinaryFormatter output, then goes either to the backend UserServer web service by name and user,
 * or to a text file under LocalFolder. Types with no serialization support can be registered
 * first, so that a field-copying surrogate handles them in both directions. The save and load
 * methods catch every failure: loaders fall back to the caller's default object and savers return
 * false. Subscribers attach once, and RestoreUserPreferences then tells each of them to restore,
 * between begin and end events.
 */
namespace NorsaVex.Compass
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using log4net;

    using NorsaVex.Compass.Plugin;
    using NorsaVex.Compass.UserPreference;
    using NorsaVex.Compass.WebServiceDef.UserService;

    /// <summary>
    /// The preferences of the logged-in user (IPreferenceService). An object is saved as a
    /// serialized string under its name with the backend's UserServer (SavePreference /
    /// GetPreference), per user: the user logged in, or the global settings' user for Superuser.
    /// Local preferences are files under LocalFolder. The attached objects restore their own
    /// preferences when RestoreUserPreferences is called.
    /// </summary>
    public class UserPreferenceService : IPreferenceService
    {
        /// <summary>
        /// Handed out through CurrentPreferenceVersion; nothing here writes it into the stored
        /// data.
        /// </summary>
        public const int PreferenceVersion = 1;

        private static readonly ILog log = LogManager.GetLogger(typeof(UserPreferenceService));

        private readonly IUserService userService;

        /// <summary>
        /// Kept in Attach order and never removed; attaching the same object twice makes it restore
        /// twice.
        /// </summary>
        private readonly List<IGotPreferences> subscribers = new List<IGotPreferences>();

        /// <summary>
        /// Shared by Serialize and Deserialize, so a type must be registered before any save or
        /// load that contains it.
        /// </summary>
        private readonly SurrogateSelector surrogates = new SurrogateSelector();

        public UserPreferenceService(IUserService userService)
        {
            this.userService = userService;
            LocalFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NorsaVex", "Compass", "Preferences");
        }

        public event EventHandler RestoreBeginEvent;

        public event EventHandler RestoreEndEvent;

        /// <summary>Where the local preferences are kept.</summary>
        public string LocalFolder { get; set; }

        #region IPluginService

        public string Name
        {
            get { return typeof(IPreferenceService).FullName; }
        }

        public string Description
        {
            get { return Name; }
        }

        public string ServiceType
        {
            get { return Name; }
        }

        #endregion

        public int CurrentPreferenceVersion
        {
            get { return PreferenceVersion; }
        }

        public void Attach(IGotPreferences subscriber)
        {
            subscribers.Add(subscriber);
        }

        public void RestoreUserPreferences()
        {
            if (RestoreBeginEvent != null) RestoreBeginEvent(this, EventArgs.Empty);
            // Loops over a copy, so a subscriber that attaches another object during restore
            // cannot break the loop; the new one waits until the next call.
            foreach (IGotPreferences subscriber in subscribers.ToArray())
            {
                // For each subscriber, global settings are restored before its own preferences.
                subscriber.RestoreMyGlobalSettings();
                subscriber.RestoreMyPreferences();
            }
            if (RestoreEndEvent != null) RestoreEndEvent(this, EventArgs.Empty);
        }

        public void RemoveCMMConfig(string server, string database, string cmmName)
        {
            // The ".cmm" suffix is added here, so callers pass the bare name. Unlike the methods
            // below, this call does not catch exceptions.
            Proxy(server).DeleteCMMConfig(database, cmmName + ".cmm");
        }

        public void RegisterSerializationSurrogate(Type type)
        {
            // One FieldSurrogate instance per registered type, valid for every streaming context.
            surrogates.AddSurrogate(type, new StreamingContext(StreamingContextStates.All), new FieldSurrogate());
        }

        public bool SaveObjectToPreference(object obj, string name, GlobalEnum.PreferenceSettings who, string server)
        {
            try
            {
                // Success means the service returned exactly 0; any other code, or any exception,
                // gives false.
                return Proxy(server).SavePreference(UserOf(who), name, Serialize(obj)) == 0;
            }
            catch (Exception e)
            {
                log.Error("Unable to save the preference " + name, e);
                return false;
            }
        }

        public void DeletePreference(string name, GlobalEnum.PreferenceSettings who, string server)
        {
            try
            {
                Proxy(server).DeletePreference(UserOf(who), name);
            }
            catch (Exception e)
            {
                log.Error("Unable to delete the preference " + name, e);
            }
        }

        public bool GetObjectFromPreference(ref object obj, string name, ref object defaultObject, GlobalEnum.PreferenceSettings who, string server)
        {
            try
            {
                string unicodeData, charData;
                ResponseFormat format = Proxy(server).GetPreference(UserOf(who), name, out unicodeData, out charData);
                // The response format decides which out value holds the data; the other one is
                // ignored.
                string data = format == ResponseFormat.Unicode ? unicodeData : charData;
                if (!string.IsNullOrEmpty(data))
                {
                    // A null or empty string counts as not stored and falls through to the
                    // default.
                    obj = Deserialize(data);
                    return true;
                }
            }
            catch (Exception e)
            {
                log.Error("Unable to load the preference " + name, e);
            }
            // Reached on a missing entry and on every failure, so obj always ends as either the
            // loaded object or defaultObject.
            obj = defaultObject;
            return false;
        }

        public bool SaveObjectToLocalPreference(object obj, string name, GlobalEnum.PreferenceSettings who, string server)
        {
            try
            {
                // Files are laid out as LocalFolder / user / server / name. For example, a
                // Superuser call with an empty server goes under the global-settings user's
                // folder, inside a folder named after GlobalSettings.ServerName.
                string file = LocalFile(name, who, server);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, Serialize(obj));
                return true;
            }
            catch (Exception e)
            {
                log.Error("Unable to save the local preference " + name, e);
                return false;
            }
        }

        public bool GetObjectFromLocalPreference(ref object obj, string name, ref object defaultObject, GlobalEnum.PreferenceSettings who, string server)
        {
            try
            {
                string file = LocalFile(name, who, server);
                if (File.Exists(file))
                {
                    // A file that exists but fails to decode or deserialize is logged, and the
                    // default is returned.
                    obj = Deserialize(File.ReadAllText(file));
                    return true;
                }
            }
            catch (Exception e)
            {
                log.Error("Unable to load the local preference " + name, e);
            }
            obj = defaultObject;
            return false;
        }

        private static UserServer Proxy(string server)
        {
            // A new proxy is built on every call. Its URL comes from GlobalSettings, using the
            // proxy's own default URL as the base, and an empty server means
            // GlobalSettings.ServerName.
            UserServer proxy = new UserServer();
            proxy.Url = GlobalSettings.GetServiceUrl(string.IsNullOrEmpty(server) ? GlobalSettings.ServerName : server, proxy.Url);
            return proxy;
        }

        /// <summary>Superuser preferences are the global settings every user shares.</summary>
        private string UserOf(GlobalEnum.PreferenceSettings who)
        {
            return who == GlobalEnum.PreferenceSettings.Superuser ? GlobalSettings.UserNameGlobalSettings : userService.LoginUserName;
        }

        private string LocalFile(string name, GlobalEnum.PreferenceSettings who, string server)
        {
            return Path.Combine(LocalFolder, UserOf(who), string.IsNullOrEmpty(server) ? GlobalSettings.ServerName : server, name);
        }

        private string Serialize(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter(surrogates, new StreamingContext(StreamingContextStates.All)).Serialize(stream, obj);
                // Base64 turns the binary stream into a plain string that can be sent to the web
                // service or written as a text file.
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        private object Deserialize(string data)
        {
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(data)))
            {
                return new BinaryFormatter(surrogates, new StreamingContext(StreamingContextStates.All)).Deserialize(stream);
            }
        }

        /// <summary>Saves the fields of a type that is not serializable (the generated proxy types).</summary>
        private class FieldSurrogate : ISerializationSurrogate
        {
            /// <summary>
            /// Returns every instance field that Type.GetFields yields for public and non-public
            /// members, read and written by name.
            /// </summary>
            private static FieldInfo[] Fields(Type type)
            {
                return type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }

            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                foreach (FieldInfo field in Fields(obj.GetType()))
                {
                    // Each value goes through the formatter again, so field types must themselves
                    // be serializable or have a surrogate.
                    info.AddValue(field.Name, field.GetValue(obj));
                }
            }

            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                foreach (FieldInfo field in Fields(obj.GetType()))
                {
                    // Fills the existing object in place and returns it.
                    // SerializationInfo.GetValue throws when a saved name is missing, and the
                    // loaders turn that into the default object.
                    field.SetValue(obj, info.GetValue(field.Name, field.FieldType));
                }
                return obj;
            }
        }
    }
}
