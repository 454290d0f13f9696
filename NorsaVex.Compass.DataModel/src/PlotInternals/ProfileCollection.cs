/*
 * Wraps an array of server-delivered profiles as a list of scalar data sets, one SingleProfile per
 * profile. The Z range is the requested start and end converted to Unix time, not a range derived
 * from the profiles themselves. Items are created afresh on every indexer access and take the
 * collection's Name at that moment. The nested enumerator walks the items through the indexer.
 */
using System;
using System.Collections;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using Profile = NorsaVex.Compass.WebServiceDef.PlotServer.Profile;
using SingleProfile = NorsaVex.Compass.PlotInternals.SingleProfile;

namespace NorsaVex.Compass.PlotInternals
{
    /// <summary>
    /// Container object for server side delivered data
    /// </summary>
    public class ProfileCollection : ScalarDataBaseclass, IScalarDataList
    {
        readonly Profile[] profileData;
        readonly double minz, maxz;
        readonly bool isLoaded;

        /// <summary>
        /// Returns a structured Container for Core service delivered profile data
        /// </summary>
        /// <param name="key"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="profiles"></param>
        public ProfileCollection(NodeKey key, DateTime start, DateTime end, Profile[] profiles)
        {
            Key = key;
            StartTime = start;
            EndTime = end;
            profileData = profiles;
            // Fixed at 5600 here; callers may overwrite it through the setter.
            MaxPoints = 5600;
            minz = UnixTime.FromDateTime(start);
            maxz = UnixTime.FromDateTime(end);
            isLoaded = true;
        }

        public bool IsLoaded
        {
            get { return isLoaded; }
        }

        public bool IsTracking
        {
            get { return false; }
        }

        public double MinZ
        {
            get { return minz; }
        }
        public double MaxZ
        {
            get { return maxz; }
        }

        public int Count
        {
            get
            {
                // A null array counts as empty, so enumeration ends at once.
                return profileData != null ? profileData.Length : 0;
            }
        }

        public IScalarData this[int index]
        {
            get
            {
                // Name is copied when the item is created, so renaming the collection later does
                // not change items already handed out.
                return new SingleProfile(profileData[index]){Name = Name};
            }
        }

        /// <summary>
        /// The new modifier hides an inherited member named Enumerator from the base class;
        /// GetEnumerator below returns this version.
        /// </summary>
        new protected class Enumerator : IEnumerator
        {
            private readonly IScalarDataList collection;
            /// <summary>
            /// Starts before the first item so that the first MoveNext lands on index 0.
            /// </summary>
            int position = -1;

            //constructor
            internal Enumerator(IScalarDataList collection)
            {
                this.collection = collection;
            }

            public bool MoveNext()
            {
                position++;
                return (position < collection.Count);
            }
            public void Reset()
            {
                position = -1;
            }

            public object Current
            {
                get
                {
                    // Each read of Current calls the indexer and so builds a new SingleProfile.
                    return collection[position];
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        public string Name { get; set; }

        public NodeKey Key { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public int MaxPoints { get; set; }
    }
}
