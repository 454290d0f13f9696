/*
 * Extension methods that rewrite the server and database parts of a node key, using the current
 * connections and the selected tree elements. One method finds the server that hosts the key's
 * database. The other strips the server and database when the key belongs to the database of the
 * current reference element.
 */
using System.Linq;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plugin;

namespace NorsaVex.Compass.Extensions
{
  public static class ITreeElementExtensions
  {
    /// <summary>
    /// Tries servers in order: first a system connector listing the database, then the fixed server
    /// name below (only for a safety system), then the setup server. If none applies, the key is
    /// returned unchanged. An empty database is filled in from the selected element.
    /// </summary>
    public static NodeKey ReplaceServerNameWithCorrectOne(this NodeKey element)
    {
      if (element == null)
        return null;

      if (element.IsServer)
        return element;

      var database = element.Database;
      if (string.IsNullOrEmpty(database))
      {
        database = ((ITreeElement)DataModelSubsystem.NodeService.SelectedElement).Id.Database;
      }

      var service = DataModelSubsystem.ConnectionService;
      var connection =
        service.GetConnections().Where(item => item.Type ==
                                               CompassCore.DataCollectorFacade.DataModel.ConnectorType.SystemConnector)
               .FirstOrDefault(item => item.DatabaseList != null && item.DatabaseList.Any(entry => entry == database));


      if (connection != null)
      {
        return new NodeKey(connection.Server, database, element.NodeId, element.MachineState,
                             element.SetupNo);
      }

      const string safetySysMvbServer = "7126 plus System Connection";
      var safetySysNodeKey = new NodeKey(safetySysMvbServer, database, element.NodeId, element.MachineState,
                                           element.SetupNo);
      if (service.IsSetup(safetySysNodeKey) && service.IsSafetySystem)
      {
        return safetySysNodeKey;
      }

      var nodeKey = new NodeKey(GlobalSettings.SetupServerName, database, element.NodeId, element.MachineState, element.SetupNo);
      if (service.IsSetup(nodeKey))
        return nodeKey;

      return element;
    }

    /// <summary>
    /// The reference element depends on the serialization context: the previous selection for
    /// server serialization, the current selection for plugin serialization. Any other context
    /// throws, even for a null key. For example, a key in database DB1 with a reference element in
    /// DB1 comes back with empty server and database.
    /// </summary>
    public static NodeKey RemoveServerNameAndDatabaseNameIfElementIsFromCurrentDatabase(this NodeKey element)
    {
      ITreeElement thisElement;
      switch (DataModelSubsystem.NodeService.SerializationContext)
      {
        case SerializationContext.ServerSerialization:
          thisElement = DataModelSubsystem.NodeService.PreviousSelectedElement as ITreeElement;
          break;
        case SerializationContext.PluginSerialization:
          thisElement = DataModelSubsystem.NodeService.SelectedElement as ITreeElement;
          break;
        default:
          throw new System.ArgumentOutOfRangeException();
      }


      if (element == null || thisElement == null)
        return element;

      var newKey = element;
      if (!string.IsNullOrEmpty(newKey.Database) && newKey.Database == thisElement.Id.Database)
        newKey = new NodeKey(string.Empty, string.Empty, element.NodeId, element.MachineState, element.SetupNo);

      return newKey;
    }
  }
}
