/*
 * Applies a note query result to the log model. The request is a node key string, and the response
 * is a list whose element 1 holds the NoteItem array and element 2 the note count. Item keys are
 * rewritten against the request and wrapped in a NoteCollection, and the log updates or clears the
 * notes for that node depending on the count.
 */
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using NorsaVex.CompassCore.DataCollectorFacade.Interfaces;
using System.Collections.Generic;

namespace NorsaVex.Compass.CacheHandlers
{
  public class NoteCacheHandler : ICacheHandler
  {

   
    public void Convert(System.Type type, object request, object o)
    {
      string nodeKey = (string)request;
      List<object> l = (List<object>)o;
      NoteItem[] noteItems = (NoteItem[])l[1];
      int noteCountForApp = (int)l[2];
      if( noteItems != null )
      {
        foreach( NoteItem noteItem in noteItems )
        {
          NodeKey key = new NodeKey( noteItem.key );
          // Rebuilds each item key from the request string plus the item's own Database, NodeId,
          // MachineState and SetupNo.
          key = new NodeKey( request as string, key.Database, key.NodeId, key.MachineState, key.SetupNo );
          noteItem.key = key.ToString();
        }
      }
      NoteCollection collection = new NoteCollection();
      collection.SetTotalNoteCount(noteCountForApp);
      collection.SetList(noteItems, false);
      if( noteCountForApp > 0 )
        CompassData.GetCompassData().Log.UpdateNoteCollection(nodeKey, collection);
      else
        CompassData.GetCompassData().Log.ClearNoteCollection(nodeKey);
    }

    public object Validate(object requests)
    {
      throw new System.NotImplementedException();
    }

  }
}
