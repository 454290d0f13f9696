/*
 * Keeps one shared map from node key strings to detector names, reached through a single lazily
 * created instance. Callers add, replace or remove entries by string key. GetDetector looks up a
 * NodeKey by its string form and returns the marker "NODETECTORDEFINED" when there is no entry.
 * SetDetector also pushes current physicals for the key's node. The lock guards only the creation
 * of the instance; the map itself is read and written without it.
 */
using System.Collections.Generic;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;

namespace NorsaVex.Compass.GridDataConverters
{
    public sealed class OnlineDetectors
    {
        #region Singleton Factory methods

        /// <summary>
        /// The outer null check skips the lock once the instance exists. The inner check stops two
        /// threads that both passed the outer check from each creating an instance.
        /// </summary>
        public static OnlineDetectors Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // ReSharper disable once RedundantCheckBeforeAssignment
                        if (instance == null)
                        {
                            instance = new OnlineDetectors();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Removing first lets a duplicate key replace the old value, because Dictionary.Add throws
        /// on an existing key.
        /// </summary>
        public void AddElementToOnlineDetectors(string key, string detector)
        {
            if (onlineDetectors.ContainsKey(key))
            {
                onlineDetectors.Remove(key);
            }
            onlineDetectors.Add(key, detector);
        }

        /// <summary>
        /// Only keys already present are updated, and an unknown key is not added. The physicals
        /// push runs on every call either way.
        /// </summary>
        public void SetDetector(string key, string detector)
        {
            if (onlineDetectors.ContainsKey(key))
            {
                onlineDetectors[key] = detector;
            }

            PhysicalsProvider physicalsProvider = new PhysicalsProvider(new NodeKey(key));
            physicalsProvider.PushCurrent();
        }

        public void RemoveElementFromDetector(string key)
        {
            if (onlineDetectors.ContainsKey(key))
            {
                onlineDetectors.Remove(key);
            }
        }

        /// <summary>
        /// Entries must be stored under exactly the string NodeKey.ToString() produces, or this
        /// lookup falls back to the marker.
        /// </summary>
        public string GetDetector(NodeKey key)
        {
            if (onlineDetectors.ContainsKey(key.ToString()))
            {
                return onlineDetectors[key.ToString()];
            }
            return "NODETECTORDEFINED";
        }
        #endregion

        private static readonly object syncRoot = new object();

        private Dictionary<string, string> onlineDetectors;

        #region private methods

        /// <summary>
        /// Private, so the only instance comes from Instance.
        /// </summary>
        OnlineDetectors()
        {
            onlineDetectors = new Dictionary<string, string>();
        }
        #endregion

        private static volatile OnlineDetectors instance;
    }
}
