/*
 * Gets the children and grandchildren of a tree element into the data cache. Prefetch acts only on
 * IfTestcase elements that are not safety-system ones. It asks TreeElementProvider.Prefetch for
 * the element when any child or grandchild is missing from the cache. The static helpers read from
 * the cache and call TreeElementProvider.SyncUpdate for each miss.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.DataCollector;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel.Plot
{
  public class FilteredOrbitPrefetcher
  {
    ITreeElement element;

    public FilteredOrbitPrefetcher(ITreeElement ele)
    {
      this.element = ele;
    }

    public void Prefetch()
    {
      if (CompassData.SafetySystem(this.element.PlotKey) || this.element.Type != NodeType.IfTestcase)
        return;

      if (!this.AllTreeElementsAvailable())
        TreeElementProvider.Prefetch(this.element, 2);  
    }

    public bool AllTreeElementsAvailable()
    {
      // Returns false at the first child or grandchild not found in the cache; an element with no
      // children counts as available.
      foreach (CacheKey key in this.element.Children)
      {
        ITreeElement ele = DataCollector.DataCollector.DataCache.Get(key) as ITreeElement;
        if (ele == null)
          return false;
        foreach (CacheKey chkey in ele.Children)
        {
          ITreeElement grandele = DataCollector.DataCollector.DataCache.Get(chkey) as ITreeElement;
          if (grandele == null)
            return false;
        }
      }
      return true;
    }

    public void FetchTwoLevelsSynchronized()
    {
      foreach (CacheKey key in this.element.Children)
      {
        ITreeElement ele = DataCollector.DataCollector.DataCache.Get(key) as ITreeElement;
        if (ele == null)
          ele = TreeElementProvider.SyncUpdate(key);
        // The returned list is not used; the call is made for the SyncUpdate calls it makes on
        // missing grandchildren.
        FilteredOrbitPrefetcher.GetChildrenSynchronized(ele);
      }
    }

    /// <summary>
    /// Use to capture elements after TreeElementProvider.SyncUpdate
    /// </summary>
    /// <param name="parentElement"></param>
    /// <returns></returns>
    public static List<ITreeElement> GetChildrenSynchronized(ITreeElement parentElement)
    {
      List<ITreeElement> result = new List<ITreeElement>();

      // An element without a child collection gives an empty list rather than null.
      if (parentElement.Children == null)
      {
        return result;
      }

      foreach (CacheKey child in parentElement.Children)
      {
        ITreeElement ele = DataCollector.DataCollector.DataCache.Get(child) as ITreeElement;
        if(ele == null)
          ele = TreeElementProvider.SyncUpdate(child);
        result.Add(ele);
      }
      return result;
    }

    public static void UpdateSnycronized(List<ITreeElement> elements)
    {
      foreach (ITreeElement ele in elements)
      {
        // Rebuilds the cache key from the PlotKey string and ignores the element that SyncUpdate
        // returns.
        TreeElementProvider.SyncUpdate(TreeElement.CreateCacheKey(ele.PlotKey.ToString()));
      }
    }

    private void UpdateAllChildrenMeasurements(ITreeElement ele)
    {
      foreach (CacheKey cha in ele.Children)
      {
        ITreeElement child = DataCollector.DataCollector.DataCache.Get(cha) as ITreeElement;
        // Children missing from the cache, or of another type, are skipped.
        if (child != null && child.Type == NodeType.IfTestcaseVariableFilter)
        {
          PhysicalsProvider provider = new PhysicalsProvider(child);
          provider.ForceUpdate();
        }
      }
    }

    private void PrefetchMeasurementEx()
    {
      this.UpdateAllChildrenMeasurements(element);
      // Covers the element's own filter children, then those of each cached IfTestcaseVariable
      // child.
      foreach(CacheKey cha in element.Children)
      {
        ITreeElement child = DataCollector.DataCollector.DataCache.Get(cha) as ITreeElement;
        if(child != null && child.Type == NodeType.IfTestcaseVariable)
          this.UpdateAllChildrenMeasurements(child);
      }
    }

  }
}
