/*
 * Fills a context menu item with one sub-entry per tree element that can deliver a filtered orbit
 * plot, all sharing the click handler given at construction. Candidates are the configured element
 * itself and its direct cached children, each checked with FilteredOrbitValidator. The menu is
 * built only when the prefetcher reports all needed tree elements available. Otherwise a one-level
 * prefetch of the element is started instead.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.DataCollector.DataCollector;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
    public class FilteredOrbitXplorerConfigurator
    {
        private ToolStripMenuItemEx baseItem;
        private ITreeElement element;
        private EventHandler addViewObject;

        public FilteredOrbitXplorerConfigurator(ToolStripMenuItemEx item, ITreeElement element, EventHandler addViewObject)
        {
            this.baseItem = item;
            this.element = element;
            this.addViewObject = addViewObject;
        }

        public void RequestDataFromServerIfNecessary()
        {
            // When everything is cached the menu is built at once; otherwise Prefetch is asked for
            // the element one level deep, and the menu is left untouched here.
            FilteredOrbitPrefetcher prefetcher = new FilteredOrbitPrefetcher(element);
            if (prefetcher.AllTreeElementsAvailable())
                PrepareContextMenu(null, EventArgs.Empty);
            else
                TreeElementProvider.Prefetch(element, 1);
        }

        // return list will contain all elements that will deliver a filtered orbit plot
        public List<ITreeElement> GetElementsWithFilteredOrbit(ITreeElement channel)
        {
            List<ITreeElement> retVal = new List<ITreeElement>();

            //dv-channgel may produce filtered orbit results as well
            if (FilteredOrbitValidator.HasFilteredOrbitPlot(channel))
                retVal.Add(channel);

            // Only direct children are examined, not grandchildren, and children missing from the
            // cache are skipped.
            foreach (CacheKey key in channel.Children)
            {
                ITreeElement child = DataCollector.DataCollector.DataCache.Get(key) as ITreeElement;
                if (child == null || !FilteredOrbitValidator.HasFilteredOrbitPlot(child))
                    continue;

                retVal.Add(child);
            }

            return retVal;
        }

        /// <summary>
        /// Sets the item text and enables the item only when at least one candidate exists. It then
        /// appends one entry per candidate in list order, with the element itself first. Existing
        /// drop-down items are not removed.
        /// </summary>
        private void PrepareContextMenu(object sender, EventArgs args)
        {
            baseItem.Text = TextRepository.Instance.GetText("FilteredOrbitXplorer.CreateViewObject.Text");

            List<ITreeElement> elementsWithFilteredOrbitPlot = GetElementsWithFilteredOrbit(element);

            baseItem.Enabled = elementsWithFilteredOrbitPlot.Count > 0;

            ToolStripItem[] toAdd = new ToolStripItem[elementsWithFilteredOrbitPlot.Count];
            for (int i = 0; i < toAdd.Length; i++)
            {
                // Resource elements get the shared "primaries" label; every other element is
                // labelled by its machine state name.
                if (elementsWithFilteredOrbitPlot[i].Type == NodeType.TreeElementResource)
                    toAdd[i] = new ToolStripMenuItemEx(TextRepository.Instance.GetText("FilteredOrbitXplorer.Primaries.Text"), addViewObject);
                else
                    toAdd[i] = new ToolStripMenuItemEx(elementsWithFilteredOrbitPlot[i].Id.MachineStateName, addViewObject);
            }
            if (toAdd.Length != 0) baseItem.DropDownItems.AddRange(toAdd);
        }
    }
}
