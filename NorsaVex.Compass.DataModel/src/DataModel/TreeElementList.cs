/*
 * Holds the tree elements for one key and raises Changed through Notify. ensureLoad starts loading
 * at most once per instance, guarded by loadStarted.
 */
using System;
using System.Collections;
using Dagw;
using NorsaVex.Compass.ServerCommunication;
using NorsaVex.Compass.ServerCommunication.Request;
using NorsaVex.Compass.LogViewServer;

namespace NorsaVex.Compass.DataModel
{
	internal class TreeElementList : ITreeElementList
	{
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger
			 (typeof(TreeElementList));
		private ArrayList list;
		/// <summary>
		/// Set before beginLoad is called, so a repeated ensureLoad call does not start a second
		/// load.
		/// </summary>
		private bool loadStarted = false;
		private bool isLoaded = false;
		private string key;
		private TreeView tree;

		public TreeElementList (string key, TreeView tree)
		{
			this.key = key;
			this.tree = tree;
			isLoaded = false;
			list = new ArrayList ();
		}

		public bool IsLoaded
		{
			get
			{
				return isLoaded;
			}
		}
		public int Count
		{
			get
			{
				return list.Count;
			}
		}
		public ITreeElement this [int index]
		{
			get
			{
				// Indexes straight into the ArrayList, so an index outside 0..Count-1 throws.
				return (ITreeElement)list[index];
			}
		}

		public IEnumerator GetEnumerator ()
		{
			return list.GetEnumerator();
		}

		public event EventHandler Changed;
		private void Notify ()
		{
			// The event field is null when no handler is attached, which is why it is checked
			// first.
			if (Changed != null)
			{
				log.Debug("Notify from '" + key.ToString() +  "'");
				Changed(this,new EventArgs());
			}
		}

		internal void ensureLoad ()
		{
			if (!loadStarted)
			{
				loadStarted = true;
				beginLoad();
			}
		}
		private void beginLoad ()
		{
		}

		private void endLoad (Request request)
		{
		}
	}
}
