/*
 * Connects a LogViewFilterSetting to the user preference service, saving and restoring its
 * MultiserverFilter as a personal setting under one fixed name. The handler attaches itself to the
 * service on construction. It marks the owner as holding a preferred filter after a successful
 * save or restore. Whenever no service is registered, each service call is skipped rather than
 * failing.
 */
namespace NorsaVex.Compass.LogView
{
    using NorsaVex.Compass.DataModel;
    using NorsaVex.Compass.UserPreference;

    public class PreferenceHandler : IGotPreferences
    {
        private readonly LogViewFilterSetting myFather;
        /// <summary>
        /// Name under which the filter is saved and looked up, in both saveToPreference and
        /// getFromPreference.
        /// </summary>
        private const string CLogViewFilterSettings = "_LogViewFilterSettings";

        /// <summary>
        /// Attaches right away, so the service can call back into this handler from construction
        /// on, if a service exists.
        /// </summary>
        internal PreferenceHandler(LogViewFilterSetting myFather)
        {
            this.myFather = myFather;
            this.attach(this);
        }

        #region IGotPreferences Members

        public bool AnyChangesInMyGlobalSettings => false;

        /// <summary>
        /// Reports personal changes exactly when the owner does not yet hold a preferred filter.
        /// </summary>
        public bool AnyChangesInMyPersonalSettings => !this.myFather.ContainsPreferredFilter;

        public bool AutoSaveMyPreferences => false;

        /// <summary>
        /// Saves the owner's MultiFilterSpec and then sets ContainsPreferredFilter. Any exception
        /// returns false and leaves the flag as it was. With no service registered, nothing is
        /// written but the result is still true.
        /// </summary>
        public bool SaveMyPreferences(GlobalEnum.PreferenceSettings what)
        {
            var success = true;
            try
            {
                this.saveToPreference(this.myFather.MultiFilterSpec);
                this.myFather.ContainsPreferredFilter = true;
            }
            catch
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// A new empty MultiserverFilter is passed as the default, and the current MultiFilterSpec
        /// as the object to load. When no service is registered, the current filter is kept. Any
        /// exception, including a failed cast, returns false.
        /// </summary>
        public bool RestoreMyPreferences()
        {
            object defaultObject = new MultiserverFilter();
            object objectToLoad = this.myFather.MultiFilterSpec;

            try
            {
                this.getFromPreference(ref objectToLoad, ref defaultObject);

                this.myFather.MultiFilterSpec = (MultiserverFilter) objectToLoad;
                if (this.myFather.MultiFilterSpec.FilterSpecs != null &&
                    this.myFather.MultiFilterSpec.FilterSpecs.Count > 0)
                {
                    // The first server's spec becomes the owner's active FilterSpec; an empty list
                    // leaves FilterSpec unchanged.
                    this.myFather.FilterSpec = this.myFather.MultiFilterSpec.FilterSpecs[0];
                }
                this.myFather.ContainsPreferredFilter = true;
            }
            catch
            {
                return false;
            }
            return true;
        }

        public bool RestoreMyGlobalSettings()
        {
            return true;
        }
        #endregion

        private void attach(IGotPreferences subscriber)
        {
            if (DataModelSubsystem.UserPreferenceService != null)
            {
                DataModelSubsystem.UserPreferenceService.Attach(subscriber);
            }
        }

        private void saveToPreference(object objectToSave)
        {
            if (DataModelSubsystem.UserPreferenceService != null)
            {
                DataModelSubsystem.UserPreferenceService.SaveObjectToPreference(
                    objectToSave,
                    CLogViewFilterSettings,
                    GlobalEnum.PreferenceSettings.PersonalSettings,
                    string.Empty);
            }
        }

        /// <summary>
        /// Returns false without a call when no service is registered. RestoreMyPreferences does
        /// not check this result.
        /// </summary>
        private bool getFromPreference(ref object objectToLoad, ref object defaultObject)
        {
            return DataModelSubsystem.UserPreferenceService != null && DataModelSubsystem.UserPreferenceService.GetObjectFromPreference(
                ref objectToLoad,
                CLogViewFilterSettings,
                ref defaultObject,
                GlobalEnum.PreferenceSettings.PersonalSettings, string.Empty);
        }
    }
}
