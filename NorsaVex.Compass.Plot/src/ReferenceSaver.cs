/*
 * Stores and retrieves scalar references and the list of saved references in user preferences, per
 * server, under the User preference setting. Public methods go through three protected helpers.
 * Each helper checks DataModelSubsystem.UserPreferenceService and does nothing, or returns false,
 * when it is null. The list is kept under one fixed preference name on each server, while each
 * reference is stored under its own name. LoadDisplayList reads that list from every System-type
 * connection and merges the entries, stamping each one with the server it came from.
 */
using System;
using System.Linq;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot;
using NorsaVex.Compass.PlotInternals;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using log4net;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// saves References between sessions in the user preference
    /// Uses NorsaVex.Compass.DataModel.DataModelSubsystem to get the proper userPreferenceService
    /// </summary>
    public class ReferenceSaver
    {
        /// <summary>
        /// Fixed preference name under which each server's list of saved references is stored.
        /// </summary>
        private const string ReferenceListName = "_ScalarSpeedReferenceList";

        /// <summary>
        /// Finds and loads all saved Reference from the preference (different databases)
        /// </summary>
        public static ReferenceDisplayList LoadDisplayList()
        {
            var loadedDisplayList = new ReferenceDisplayList();
            var serverNames = from item in NorsaVex.Compass.DataModel.DataModelSubsystem.ConnectionService.GetConnections()
                              where item.Type == ConnectorType.System
                              select item.Server;

            foreach (var serverName in serverNames)
            {
                // Reset for each server, so one server's lookup cannot change the default compared
                // against for the next.
                object defaultDisplayList = string.Empty;
                object msd = new ReferenceDisplayList();
                // When the lookup returns true, the loaded list is saved back under the same name
                // and server.
                if (GetFromPreference(ref msd, ReferenceListName, ref defaultDisplayList, serverName))
                {
                    SaveToPreference(msd, ReferenceListName, serverName);
                }
                if (!msd.Equals(defaultDisplayList))
                {
                    if (msd is ReferenceDisplayList)
                    {
                        // The loop casts each entry to ReferenceDisplayInfo, so any other element
                        // type throws InvalidCastException.
                        foreach (ReferenceDisplayInfo di in ((ReferenceDisplayList)msd).DisplayList)
                        {
                            // Server is NonSerialized in ReferenceDisplayInfo and is not stored
                            // with the entry, so it is set here from the server the list was read
                            // from.
                            di.Server = serverName;
                            loadedDisplayList.DisplayList.Add(di);
                        }
                    }
                }
            }
            return loadedDisplayList;
        }

        /// <summary>
        /// Saves a list of References to the specified preference server
        /// </summary>
        public static void SaveDisplayList(ReferenceDisplayList reference, string serverName)
        {
            SaveToPreference(reference, ReferenceListName, serverName);
        }



        /// <summary>
        /// Loads a saved Reference
        /// </summary>
        public static ReferenceSerializable LoadReference(string referenceName, string serverName)
        {
            object defaultObject = null;
            ReferenceSerializable savedReference = null;
            // Target and default are the same variable, so both refs point at one slot that starts
            // null and ends holding the lookup's result.
            if (GetFromPreference(ref defaultObject, referenceName, ref defaultObject, serverName))
            {
                SaveToPreference(defaultObject, referenceName, serverName);
            }
            // Only an object of exactly ReferenceSerializable type is returned; anything else,
            // including null, yields null. Unlike the map loads, no server is assigned here.
            if (defaultObject != null && defaultObject.GetType() == typeof(ReferenceSerializable))
            {
                savedReference = (ReferenceSerializable)defaultObject;
            }
            return savedReference;
        }

        /// <summary>
        /// Saves a Reference to the specified server preference
        /// </summary>
        public static void SaveReference(ReferenceSerializable reference, string referenceName, string serverName)
        {
            SaveToPreference(reference, referenceName,serverName);
        }


        /// <summary>
        /// Removes only the named reference entry from that server's preferences; the saved display
        /// list is left unchanged.
        /// </summary>
        public static void DeleteReference(string referenceName, string serverName)
        {
            Delete(referenceName, serverName);
        }

        /// <summary>
        /// User is the preference setting for every read, write and delete in this class; the
        /// helpers are protected, so derived classes can call them too.
        /// </summary>
        protected static void SaveToPreference(object objectToSave, string referenceName, string serverName)
        {
            if ( NorsaVex.Compass.DataModel.DataModelSubsystem.UserPreferenceService != null)
            {
                NorsaVex.Compass.DataModel.DataModelSubsystem.UserPreferenceService.SaveObjectToPreference(objectToSave, referenceName, GlobalEnum.PreferenceSettings.User,
                                                                                serverName);
            }
        }

        protected static bool GetFromPreference(ref object objectToLoad, string referenceName,
                              ref object defaultObject, string serverName)
        {
            if ( NorsaVex.Compass.DataModel.DataModelSubsystem.UserPreferenceService != null)
            {
                return
                    NorsaVex.Compass.DataModel.DataModelSubsystem.UserPreferenceService.GetObjectFromPreference(ref objectToLoad, referenceName, ref defaultObject,
                                                                      GlobalEnum.PreferenceSettings.User, serverName);
            }
            // Without a preference service nothing is loaded, and callers then skip the save-back
            // step.
            return false;
        }

        protected static void Delete(string referenceName, string serverName)
        {
            if (NorsaVex.Compass.DataModel.DataModelSubsystem.UserPreferenceService != null)
            {
                NorsaVex.Compass.DataModel.DataModelSubsystem.UserPreferenceService.DeletePreference(referenceName, GlobalEnum.PreferenceSettings.User, serverName);
            }
        }



    }
}
