/*
 * Turns a flat server list of plant tree nodes into tree elements and stores them in the shared
 * data cache. For each node key, Convert collects the child keys and names, and it builds an
 * element for each visible node. UpdateDataCache then inserts the elements in an order that puts a
 * parent in the cache before its child. Validate reports which plot keys have no cached element.
 * Father keys are trimmed or filled in on the shared node objects, so later lookups see those
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NorsaVex.Compass.TreeInternals;
using NorsaVex.Compass.WebServiceDef.LogViewService;
using NodeKey = NorsaVex.Compass.CommonDataModel.NodeKey;
using TreeElement = NorsaVex.Compass.DataModel.TreeElement;
using CacheKey = NorsaVex.CompassCore.DataCollectorFacade.DataModel.CacheKey;

using log4net;

namespace NorsaVex.Compass.CacheHandlers
{
  public class ElementCacheHandler : NorsaVex.CompassCore.DataCollectorFacade.Interfaces.ICacheHandler
  {
    static readonly ILog Log = LogManager.GetLogger(typeof(ElementCacheHandler));

    public void Convert(Type type, object requests, object o)
    {
      var plantTreeNodes = (List<PlantTreeNode>)o;
      var elementCreator = new ElementCreator();
      var elementKeysFromServer = plantTreeNodes.Select(plantTreeNode => new NodeKey(plantTreeNode.nodeKey))
                                                .ToList();

      var elementInfoFromServer =
        new List<KeyValuePair<DataModel.ITreeElement, PlantTreeNode>>();
      foreach (var elementKeyFromServer in elementKeysFromServer)
      {
        List<string> childrenNames;
        // findChildren runs before this node's own father key is trimmed below, but it already
        // sees trims made for nodes handled earlier.
        var childKeys = findChildren(elementKeyFromServer, plantTreeNodes.ToArray(), out childrenNames);
        var elementFromServer = findElementFromServer(plantTreeNodes.ToArray(), elementKeyFromServer);

        if(elementFromServer == null)
        {
          Log.Error("Unable to find element. Is it missing from the server?. ServerKey: " + elementKeyFromServer);
          continue;
        }

        // Non-root nodes with measurement data lose the last path segment of their father key, so
        // a/b/c becomes a/b. The change is written into the shared node, so the parent lookup
        // further down uses the trimmed key.
        if (elementFromServer.nodeLine != NodeLine.Root && elementFromServer.measNode != null)
          elementFromServer.fatherKey = string.IsNullOrEmpty(elementFromServer.fatherKey) ? "" : elementFromServer.fatherKey.Substring(0, elementFromServer.fatherKey.LastIndexOf("/", StringComparison.Ordinal));

        if (elementFromServer.visible)
        {
          var ele = elementCreator.createNewNode(elementFromServer.kind,
                                                 new NodeKey(elementFromServer.nodeKey), childKeys,
                                                 childrenNames.ToArray(), elementFromServer);

          elementInfoFromServer.Add(new KeyValuePair<DataModel.ITreeElement, PlantTreeNode>(ele, elementFromServer));
        }
      }

      var elements = new Dictionary<NodeKey, KeyValuePair<DataModel.ITreeElement, PlantTreeNode>>();
      // Where is evaluated lazily while elements fills, so when several elements share a PlotKey
      // only the first one is kept.
      foreach (var elementInfo in elementInfoFromServer.Where(treeElement => !elements.ContainsKey(treeElement.Key.PlotKey)))
      {
        elements.Add(elementInfo.Key.PlotKey, elementInfo);
      }

      // Each pass removes at least one entry, so the loop ends. A child is cached only when its
      // parent key is absent, so a waiting parent is always cached before it.
      while (elements.Count > 0)
      {
        foreach (var elementInfo in elementInfoFromServer)
        {
          var treeElement = (TreeElement)elementInfo.Key;

          NodeKey parentKey;
          // Plant-level nodes hang directly under their server, so their parent key is built from
          // the server name alone.
          if (elementInfo.Key.PlotKey.IsPlantNode)
            parentKey = new NodeKey(elementInfo.Key.PlotKey.Server);
          else
            parentKey = new NodeKey(treeElement.NodeFromServer.fatherKey);
          if (elements.ContainsKey(parentKey))
          {
            var parentInfo = elements[parentKey];
            elements.Remove(parentKey);
            UpdateDataCache(parentInfo);
          }
          else if (elements.ContainsKey(elementInfo.Key.PlotKey))
          {
            elements.Remove(elementInfo.Key.PlotKey);
            UpdateDataCache(elementInfo);
          }
        }
      }
    }

    /// <summary>
    /// If the fresh element has no children but the cached one under the same cache key does, the
    /// element is rebuilt with the cached child keys and an empty name list. The old element is
    /// disposed after the new one is inserted.
    /// </summary>
    private static void UpdateDataCache(KeyValuePair<DataModel.ITreeElement, PlantTreeNode> element)
    {
      var elementToInsert = element.Key;
      var existingElementInCache = DataCollector.DataCollector.DataCache.Get(elementToInsert.CacheKeyObj) as DataModel.ITreeElement;
      if (existingElementInCache != null && elementToInsert.Children.Length == 0 &&
          existingElementInCache.Children != null && existingElementInCache.Children.Length !=0)
      {
        var creator = new ElementCreator();
        elementToInsert = creator.createNewNode(element.Value.kind, elementToInsert.PlotKey, existingElementInCache.Children, new string[] { }, element.Value);
      }
      DataCollector.DataCollector.DataCache.Insert(elementToInsert.CacheKeyObj, elementToInsert);

      if (existingElementInCache != null)
        existingElementInCache.Dispose();
    }

    /// <summary>
    /// Takes a string array of plot keys and returns those with no ITreeElement entry in the data
    /// cache. An empty input gives an empty array.
    /// </summary>
    public object Validate(object requests)
    {
      var notInCache = new List<String>();
      var i = 0;
      foreach (var plotKey in (string[])requests)
      {
        if (!DataCollector.DataCollector.DataCache.Contains(new CacheKey(typeof(DataModel.ITreeElement), ((string[])requests)[i])))
        {
          notInCache.Add(plotKey);
        }
        i++;
      }
      return notInCache.ToArray();
    }

    PlantTreeNode findElementFromServer(PlantTreeNode[] serverElements, NodeKey searchKey)
    {
      PlantTreeNode elementFromServer = null;

      foreach (var serverElement in serverElements)
      {
        if (searchKey.Equals(new NodeKey(serverElement.nodeKey)))
        {
          elementFromServer = serverElement;
          break;
        }
      }
      return elementFromServer;
    }

    /// <summary>
    /// Returns cache keys only for visible matching nodes, but childrenNames gets every matching
    /// node, so it can be longer than the result. Configuration logs have their database appended
    /// in parentheses.
    /// </summary>
    CacheKey[] findChildren(NodeKey parent, PlantTreeNode[] serverElements, out List<string> childrenNames)
    {
      var children = new System.Collections.ArrayList();
      childrenNames = new List<string>();
      foreach (var serverElement in serverElements)
      {
        // A root node without a father key takes the parent key of its cached element, written
        // back into the node.
        if (serverElement.kind == NodeType.Root && serverElement.fatherKey == null)
        {
          var cachedElement = DataCollector.DataCollector.DataCache.Get(new CacheKey(typeof(DataModel.ITreeElement), serverElement.nodeKey)) as DataModel.ITreeElement;
          if (cachedElement != null && cachedElement.Parent != null)
            serverElement.fatherKey = cachedElement.Parent.CacheKeyObj.NodeKey;
        }

        var fatherKey = new NodeKey(serverElement.fatherKey);
        // The effective father key skips a machine-state level for spectrum, demod and sport
        // points, and for scalar and trace-analysis points only when they are continuous.
        switch (serverElement.nodeLine)
        {
          case NodeLine.SpectrumMeasPoint:
          case NodeLine.DemodPoint:
          case NodeLine.SportMeasPoint:
            if(serverElement.fatherKey != null && fatherKey.IsMachineStateNode)
              fatherKey = new NodeKey(serverElement.fatherKey.Substring(0, serverElement.fatherKey.LastIndexOf("/", StringComparison.Ordinal)));
            break;
          case NodeLine.ScalarMeasPoint:
          case NodeLine.TraceAnalysis:
            if (serverElement.measNode != null && serverElement.measNode.continuous && serverElement.fatherKey != null && fatherKey.IsMachineStateNode)
              fatherKey = new NodeKey(serverElement.fatherKey.Substring(0, serverElement.fatherKey.LastIndexOf("/", StringComparison.Ordinal)));
            break;
          default:
            break;
        }
        
        if (parent.Equals(fatherKey))
        {
          if (serverElement.visible)
            children.Add(new CacheKey(typeof(DataModel.ITreeElement), serverElement.nodeKey));

          var serverKey = new NodeKey(serverElement.nodeKey);
          if (serverElement.kind == NodeType.ConfigurationLog)
            childrenNames.Add(serverElement.nodeName + " (" + serverKey.Database + ')');
          else
            childrenNames.Add(serverElement.nodeName);
        }
      }
      return (CacheKey[])children.ToArray(typeof(CacheKey));
    }

    private string[] findChildrenNames(NodeKey parent, PlantTreeNode[] serverElements)
    {
      var elementName = new System.Collections.ArrayList();

      foreach (var serverElement in serverElements)
      {
        if (parent.Equals(new NodeKey(serverElement.fatherKey)))
        {
          var serverKey = new NodeKey(serverElement.nodeKey);
          if (serverElement.kind == NodeType.ConfigurationLog)
            elementName.Add(serverElement.nodeName + " (" + serverKey.Database + ')');
          else
            elementName.Add(serverElement.nodeName);
        }
      }
      return (string[])elementName.ToArray(typeof(string));
    }
  }
}
