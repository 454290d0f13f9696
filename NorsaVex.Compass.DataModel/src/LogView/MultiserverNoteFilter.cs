/*
 * Stores one NotebookFilterSpec per server alongside a shared server/database selection list. It
 * uses the same list-to-array handling for serialization as the log view multiserver filter. Here
 * the array goes under the key "NoteFilters".
 */
namespace NorsaVex.Compass.LogView
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using NorsaVex.Compass.DataModel;

    [Serializable]
    public class MultiserverNoteFilter : ISerializable, IDeserializationCallback
    {

        /// <summary>
        /// Holds the specs only while serializing or deserializing; the list property is the live
        /// data.
        /// </summary>
        private NotebookFilterSpec[] filters;

        public MultiserverNoteFilter()
        {
            this.ServerDatabaseList = new SelectionList();
            this.NotebookFilterSpec = new List<NotebookFilterSpec>();
        }

        /// <summary>
        /// Reads only the array, so the NotebookFilterSpec list stays null until OnDeserialization
        /// copies the array into it.
        /// </summary>
        public MultiserverNoteFilter(SerializationInfo info, StreamingContext context)
        {
            this.ServerDatabaseList = (SelectionList)info.GetValue("ServerDatabaseList", typeof(SelectionList));
            this.filters = (NotebookFilterSpec[])info.GetValue("NoteFilters", typeof(NotebookFilterSpec[]));
        }

        /// <summary>
        /// First spec whose Server equals the argument, or null when there is none.
        /// </summary>
        public NotebookFilterSpec GetFilterSpec(string server)
        {
            var spec = this.NotebookFilterSpec.Find(x => x.Server == server);

            return spec;
        }

        public SelectionList ServerDatabaseList { get; set; }

        public List<NotebookFilterSpec> NotebookFilterSpec { get; set; }

        /// <summary>
        /// Copies the current list into the array before storing it, so the stream reflects the
        /// list at serialization time.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ServerDatabaseList", this.ServerDatabaseList);
            this.filters = this.NotebookFilterSpec.ToArray();
            info.AddValue("NoteFilters", this.filters);
        }

        public void OnDeserialization(object sender)
        {
            this.NotebookFilterSpec = new List<NotebookFilterSpec>(this.filters);
        }

    }
}
