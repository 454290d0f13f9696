/*
 * Keeps one FilterSpec per server alongside a shared server/database selection list. For
 * serialization the list of specs is turned into an array. After deserialization the list is
 * rebuilt from that array in OnDeserialization.
 */
namespace NorsaVex.Compass.LogView
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    [Serializable]
    public class MultiserverFilter : ISerializable, IDeserializationCallback
    {
        /// <summary>
        /// Holds the specs only while serializing or deserializing; between those steps the list in
        /// FilterSpecs is the live data.
        /// </summary>
        private FilterSpec[] filters;

        public MultiserverFilter()
        {
            this.ServerDatabaseList = new SelectionList();
            this.FilterSpecs = new List<FilterSpec>();
        }

        /// <summary>
        /// Fills only the array. FilterSpecs stays null until OnDeserialization runs, after the
        /// formatter has finished the whole object graph, including the FilterSpec objects inside
        /// the array.
        /// </summary>
        public MultiserverFilter(SerializationInfo info, StreamingContext context)
        {
            this.ServerDatabaseList = (SelectionList)info.GetValue("ServerDatabaseList", typeof(SelectionList));
            this.filters = (FilterSpec[])info.GetValue("Filters", typeof(FilterSpec[]));
        }

        /// <summary>
        /// Returns the first spec whose Server equals the argument under ordinal string equality,
        /// or null when none matches.
        /// </summary>
        public FilterSpec GetFilterSpec(string server)
        {
            var spec = this.FilterSpecs.Find(x => x.Server == server);

            return spec;
        }

        public SelectionList ServerDatabaseList { get; set; }

        public List<FilterSpec> FilterSpecs { get; set; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ServerDatabaseList", this.ServerDatabaseList);
            this.filters = this.FilterSpecs.ToArray();
            info.AddValue("Filters", this.filters);
        }

        public void OnDeserialization(object sender)
        {
            this.FilterSpecs = new List<FilterSpec>(this.filters);
        }

        /// <summary>
        /// Removes only the first spec for that server, then appends newFilter at the end. If no
        /// spec matches, nothing is removed and the list simply grows. Later lookups use
        /// newFilter.Server, not the server argument.
        /// </summary>
        public void UpdateFilterSpec(string server, FilterSpec newFilter)
        {
            var oldFilterSpec = this.GetFilterSpec(server);
            this.FilterSpecs.Remove(oldFilterSpec);
            this.FilterSpecs.Add(newFilter);
        }
    }
}
