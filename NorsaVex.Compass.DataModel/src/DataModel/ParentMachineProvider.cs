/*
 * Finds the machine that owns a tree element. It first checks the cache for a loaded machine at
 * the element's node. Failing that, it walks the ancestor list of its AncestorContainerProvider
 * dependency and returns the first ancestor that qualifies.
 */
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel
{
    public class ParentMachineProvider : AncestorTreeElementProvider
    {
        public ParentMachineProvider(ITreeElement treeElement) : base(treeElement)
        {
        }

        /// <summary>
        ///     Tries to get the machine from the cache.
        ///     If not found, it requests a new machine information from the server,
        ///     stores it into the cache and returns it.
        /// </summary>
        /// <returns>The machine.</returns>
        public ITreeElement GetParentMachine()
        {
            var parentMachine = GetLoadedMachine();
            if (parentMachine != null)
                return parentMachine;

            // The first try loads ancestors only if they are not loaded yet. If it finds nothing,
            // the second try forces a fresh synchronous load and searches again, so UpdateSync
            // runs at most twice per call.
            parentMachine = RetrieveMachineFromContainer(false) ?? RetrieveMachineFromContainer(true);
            return parentMachine;
        }

        public override void UpdateSync()
        {
            // The dependency is brought up to date before this provider sends its own synchronous
            // request.
            dependency.UpdateSync();
            SendSynchronRequestCommand();
        }

        protected override List<CacheKey> CacheKeysToRequest()
        {
            // Only keys missing from the cache are requested, so elements already loaded are not
            // fetched again.
            return CreateRelevantCacheKeys().Where(cKey => !DataCollector.DataCollector.DataCache.Contains(cKey)).ToList<CacheKey>();
        }

        private ITreeElement RetrieveMachineFromContainer(bool force)
        {
            if (!IsLoaded || force)
                UpdateSync();

            var ownerTreeElement = TreeElementProvider.GetElementFromCache(nodeKey);

            // Ancestors are checked in list order, and the first cached one of type MachineProcess
            // is returned.
            foreach (var ancestor in ((AncestorContainerProvider) Dependency).Ancestors.Ancestors)
            {
                var currentElement = TreeElementProvider.GetElementFromCache(ancestor);
                if (currentElement != null && currentElement.Type == NodeType.MachineProcess)
                    return currentElement;

                // For a non-6000 node with a computed or classic measurement, the search also
                // stops at an ancestor if the owner has a parent, or if the ancestor is a housing
                // or DC motor directly under a housing. The owner's parent is returned if present,
                // otherwise that ancestor.
                if (ownerTreeElement != null && !ownerTreeElement.Id.Is6000Node &&
                    (ownerTreeElement.Id.Measurement.Type.IsComputed || ownerTreeElement.Id.Measurement.Type.IsClassic) &&
                    (ownerTreeElement.Parent != null || (currentElement != null &&
                                                         ((currentElement.Type == NodeType.MachineHousing) ||
                                                          (currentElement.Type == NodeType.MotorDC)) &&
                                                         ((currentElement.Parent != null) &&
                                                          currentElement.Parent.Type == NodeType.MachineHousing))))
                {
                    return ownerTreeElement.Parent ?? currentElement;
                }
            }

            return null;
        }

        private ITreeElement GetLoadedMachine()
        {
            var machineKey = TreeElement.CreateCacheKey(new NodeKey(nodeKey.Server, nodeKey.Database, nodeKey.NodeId, -1, -1).ToString());
            // Returns null when that entry is missing. A found element counts if it is a
            // MachineProcess itself or its direct parent is one.
            if (!DataCollector.DataCollector.DataCache.Contains(machineKey))
                return null;
          
            var machine = (ITreeElement) DataCollector.DataCollector.DataCache.Get(machineKey);

            if (machine.Type == NodeType.MachineProcess)
                return machine;
         
            return machine.Parent == null || machine.Parent.Type != NodeType.MachineProcess ? null : machine.Parent;
        }
    }
}
