/*
 * Gives access to one tree element's note in the data cache, builds blank note records for that
 * element and passes cache updates on to subscribers. The cache key pairs the ITreeElement type
 * with the element's key string. TheNote reads the cache on every access and is null when the
 * value is missing or not a Note; IsLoaded is exactly that test.
 */
using System;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.Compass.CommonDataModel;

using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.Compass.TreeInternals;

namespace NorsaVex.Compass.DataModel
{
    public class NoteProvider : IModel
    {
        private string nodeKey;
        private CacheKey cacheKey;
        private ITreeElement element;

        /// <summary>
        /// The element must be a TreeElement, or the cast throws InvalidCastException.
        /// </summary>
        public NoteProvider(ITreeElement treeElement)
        {
            nodeKey = ((TreeElement)treeElement).key.ToString();
            cacheKey = new CacheKey(typeof(ITreeElement), nodeKey);

            this.element = treeElement;
        }

        public Note TheNote
        {
            get
            {
                var value = DataCollector.DataCollector.DataCache.Get(cacheKey);
                return value as Note;
            }
        }


        /// <summary>
        /// The blank note has empty text, time 0 and user "unknown", and it is not put into the
        /// cache. The as cast cannot give null here because the constructor already required a
        /// TreeElement.
        /// </summary>
        public Note CreateNote()
        {
            NoteItem noteItem = new NoteItem();

            noteItem.nodeName = new NorsaVex.Compass.WebServiceDef.LogViewService.unidbchar();
            noteItem.user = new NorsaVex.Compass.WebServiceDef.LogViewService.unidbchar();
            noteItem.note = new NorsaVex.Compass.WebServiceDef.LogViewService.unidbchar();

            noteItem.key        = nodeKey.ToString();
            noteItem.nodeName.unichar   = element.Id.NodeName;
            noteItem.nodeType   = (element as TreeElement).nodeFromServer.kind;
            noteItem.note.unichar       = "";
            noteItem.time       = 0;
            noteItem.user.unichar       = "unknown";

            return new Note(noteItem);
        }


        /// <summary>
        /// Each add or remove also makes one subscribe or unsubscribe call on the cache for this
        /// key.
        /// </summary>
        public event EventHandler Changed
        {
            add
            {
                noteChanged += value;
                DataCollector.DataCollector.DataCache.Subscribe(cacheKey, noteUpdated);
            }
            remove
            {
                noteChanged -= value;
                DataCollector.DataCollector.DataCache.Unsubscribe(cacheKey, noteUpdated);
            }
        }

        /// <summary>
        /// The sender passed to handlers is the current cached note, which may be null, not the
        /// provider.
        /// </summary>
        protected void NotifyNoteChanged()
        {
            if (noteChanged != null)
                noteChanged(TheNote, EventArgs.Empty);
        }

        private void noteUpdated(CacheKey cacheKey)
        {
            NotifyNoteChanged();
        }

        private event EventHandler noteChanged;

        #region IModel Members

        public bool IsLoaded
        {
            get { return TheNote != null; }
        }

        #endregion
    }

}
