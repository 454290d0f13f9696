/*
 * Stores and retrieves performance maps, background maps and lists of map names in user
 * preferences, one store per server, under the superuser preference setting. Every public method
 * goes through three private helpers. Each helper first checks
 * DataModelSubsystem.UserPreferenceService and does nothing, or returns false, when it is null.
 * Loading a list walks every System-type connection, reads the named list from each server and
 * merges the entries into one list tagged with their server name. Single-map loads save the loaded
 * object back when the lookup returns true, then return it only if its exact runtime type matches.
 */
using System.Collections.Generic;
using System.Linq;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.DataModel;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// PerformanceMapSaver saves PerformanceMap between sessions in the user preference
    /// Uses NorsaVex.Compass.DataModel.DataModelSubsystem to get the proper userPreferenceService
    /// </summary>
    public class PerformanceMapSaver
    {
        /// <summary>
        /// Finds and loads all saved PerformanceMaps from the preference (different databases)
        /// </summary>
        public static ReferenceDisplayList LoadDisplayList(string referenceListName)
        {
            // Shared by every server in the loop and passed by ref, so any value a lookup assigns
            // to it is what later iterations compare against.
            object defaultDisplayList = string.Empty;
            var loadedDisplayList = new ReferenceDisplayList();
            // Only connections of type System are queried, each yielding its Server name; the
            // query runs when the foreach enumerates it.
            var serverNames = from item in NorsaVex.Compass.DataModel.DataModelSubsystem.ConnectionService.GetConnections()
                              where item.Type == ConnectorType.System
                              select item.Server;

            foreach (var serverName in serverNames)
            {
                // Starts as an empty list for each server and is filled through ref by the lookup.
                object msd = new ReferenceDisplayList();
                if (GetFromPreference(ref msd, referenceListName, ref defaultDisplayList, serverName))
                {
                    // When the lookup returns true, the object just read is saved back under the
                    // same name and server before it is used.
                    SaveToPreference(msd, referenceListName, serverName);
                }
                // Entries are taken only when the result differs from the default and is a
                // ReferenceDisplayList; any other result is skipped.
                if (!msd.Equals(defaultDisplayList))
                {
                    if (msd is ReferenceDisplayList)
                    {
                        // DisplayList is an untyped ArrayList, and the string loop variable casts
                        // each element, so a non-string entry throws InvalidCastException.
                        foreach (string displayListItem in ((ReferenceDisplayList)msd).DisplayList)
                        {
                            // Each name is paired with its server: server A holding [m1] and
                            // server B holding [m2, m3] give (A, m1), (B, m2), (B, m3).
                            loadedDisplayList.DisplayList.Add(new KeyValuePair<string, string>(serverName, displayListItem));                            
                        }
                    }
                }
            }
            return loadedDisplayList;
        }

        /// <summary>
        /// Saves a list of PerformanceMaps to the specified preference server
        /// </summary>
        public static void SaveDisplayList(string serverName,ReferenceDisplayList reference, string referenceListName)
        {
            SaveToPreference(reference, referenceListName,serverName);
        }

        /// <summary>
        /// Loads a saved PerformanceMap
        /// </summary>
        public static PerformanceMap LoadPerformanceMap(string serverName, string referenceName)
        {
            object defaultObject = null;
            PerformanceMap savedReference = null;
            // The same variable is passed as both target and default, so both refs point at one
            // storage slot; it starts null and holds whatever the lookup leaves there.
            if (GetFromPreference(ref defaultObject, referenceName, ref defaultObject, serverName))
            {
                SaveToPreference(defaultObject, referenceName, serverName);
            }
            // The exact-type test rejects null, other types and subclasses, and in those cases
            // null is returned.
            if (defaultObject != null && defaultObject.GetType() == typeof(PerformanceMap))
            {
                savedReference = (PerformanceMap)defaultObject;
                // The map's Server is set to the server it was read from.
                savedReference.Server = serverName;
            }
            return savedReference;
        }

        /// <summary>
        /// Loads a saved PerformanceBackgroundMap
        /// </summary>
        public static PerformanceBackgroundMap LoadPerformanceBackgroundMap(string serverName, string referenceName)
        {
            object defaultObject = null;
            PerformanceBackgroundMap savedReference = null;
            // Same load sequence as LoadPerformanceMap, with PerformanceBackgroundMap as the only
            // accepted type.
            if (GetFromPreference(ref defaultObject, referenceName, ref defaultObject, serverName))
            {
                SaveToPreference(defaultObject, referenceName, serverName);
            }
            if (defaultObject != null && defaultObject.GetType() == typeof(PerformanceBackgroundMap))
            {
                savedReference = (PerformanceBackgroundMap)defaultObject;
                savedReference.Server = serverName;
            }
            return savedReference;
        }

        /// <summary>
        /// Saves a PerformanceMap to the specified server preference
        /// </summary>
        public static void SavePerformanceMap(string server, PerformanceMap map, string referenceName)
        {
            SaveToPreference(map, referenceName, server);
        }

        /// <summary>
        /// Saves a PerformanceBackgroundMap to the specified server preference
        /// </summary>
        public static void SavePerformanceBackground(string server, PerformanceBackgroundMap map, string referenceName)
        {
            SaveToPreference(map, referenceName, server);
        }

        /// <summary>
        /// Removes the preference entry with the given name on the given server; nothing happens
        /// when the preference service is null.
        /// </summary>
        public static void DeleteMap(string serverName, string referenceName)
        {
            Delete(referenceName, serverName);
        }

        private static void SaveToPreference(object objectToSave, string referenceName, string serverName)
        {
            if (NorsaVex.Compass.DataModel.DataModelSubsystem.UserPreferenceService != null)
            {
                // Superuser is the preference setting used by every read, write and delete in this
                // class.
                NorsaVex.Compass.DataModel.DataModelSubsystem.UserPreferenceService.SaveObjectToPreference(objectToSave, referenceName,GlobalEnum.PreferenceSettings.Superuser,
                                                                                serverName);
            }
        }

        private static bool GetFromPreference(ref object objectToLoad, string referenceName,
                              ref object defaultObject, string serverName)
        {
            
            if (NorsaVex.Compass.DataModel.DataModelSubsystem.UserPreferenceService != null)
            {
                // The service's result decides whether callers save the loaded object back;
                // without a service, false is returned and nothing is loaded.
                return
                    NorsaVex.Compass.DataModel.DataModelSubsystem.UserPreferenceService.GetObjectFromPreference(ref objectToLoad, referenceName, ref defaultObject,
                                                                      GlobalEnum.PreferenceSettings.Superuser, serverName);
            }
            
            return false;
        }

        private static void Delete(string referenceName, string serverName)
        {
            if (NorsaVex.Compass.DataModel.DataModelSubsystem.UserPreferenceService != null)
            {
                NorsaVex.Compass.DataModel.DataModelSubsystem.UserPreferenceService.DeletePreference(referenceName, GlobalEnum.PreferenceSettings.Superuser, serverName);
            }
            
        }
    }
}
