/*
 * Pastes the clipboard element into an owner. Two separate copies are read from the clipboard: one
 * is inserted into the model, and the other serves as the source for CopyFrom, which the
 * type-specific branches apply after insertion. Import/export nodes are dropped from a pasted
 * resource group. A pasted machine's channels are detached first, so that only its import/export
 * channels are placed, each under the module named in it. The paste cannot be undone or redone and
 * reports InvalidateUndos as true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;


namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    public class CLPasteCommand : CLCommandBase
    {
        private IOwner OwnerElement = null;
        private Type PasteElementType = null;

        public CLPasteCommand(IOwner ownerElem, Type typ)
            : base()
        {
            OwnerElement = ownerElem;
            PasteElementType = typ;
        }

        public override int Execute()
        {
            // clone element from clipboard
            CLElementBase elemFromClipboard = Ctrl.ClipboardHandler.GetElementFromClipboard(PasteElementType);
            // A second copy of the same clipboard content. It is never inserted and is only used
            // as the CopyFrom source further down.
            CLElementBase elemFromClipboardOrig = Ctrl.ClipboardHandler.GetElementFromClipboard(PasteElementType);

            // Only the root is flagged here; SetHierarchyLoaded marks its descendants after
            // insertion.
            elemFromClipboard.IsLoaded = true;

            // Import/export nodes are removed from both copies, so that neither the inserted group
            // nor the CopyFrom source carries them.
            if (elemFromClipboard is CLResourceGroup)
            {
                foreach (CLModule module in elemFromClipboard.ElementList)
                {
                    if (module is CLImexNode)
                    {
                        elemFromClipboard.ElementList.Remove(module);
                    }
                }

                foreach (CLModule module in elemFromClipboardOrig.ElementList)
                {
                    if (module is CLImexNode)
                    {
                        elemFromClipboardOrig.ElementList.Remove(module);
                    }
                }
            }
                

            // A pasted machine's channels go the way of a pasted channel (below): a module's
            // channel stays with its module and the machine it was copied from, only an
            // import/export channel is placed, under the module named in it, for the new machine.
            CLChannel[] machineChannels = elemFromClipboard.ElementList.OfType<CLChannel>().ToArray();
            // machineChannels is taken for any element type, but the channels are only detached
            // when the pasted element is a machine.
            if (elemFromClipboard is CLMachine)
            {
                foreach (CLChannel channel in machineChannels)
                {
                    elemFromClipboard.ElementList.Remove(channel);
                }
            }

            // insert element (VC6000 and VIM are to be treated later)
            if (!(elemFromClipboard is CLChannel))
            {
                // A pasted channel is never added here; it only enters the model below, under the
                // module named in it.
                OwnerElement.Add(elemFromClipboard);
                SetHierarchyLoaded(elemFromClipboard);
            }

            // For a machine, this is its detached channels. Otherwise it is a one-entry array
            // holding the element as a channel, or null when it is not one, which the loop skips.
            CLChannel[] pastedChannels = elemFromClipboard is CLMachine ? machineChannels : new[] { elemFromClipboard as CLChannel };
            foreach (CLChannel importChannel in pastedChannels)
            {
                if (importChannel == null || !importChannel.IsImexChannel)
                {
                    continue;
                }

                CLElementBase ModuleToAdd = null;
                // An empty SavedModuleName, or a name that FindNodeByName does not resolve, leaves
                // the channel unplaced.
                if (!String.IsNullOrEmpty(importChannel.SavedModuleName))
                {
                    ModuleToAdd = OwnerElement.Plant.FindNodeByName(importChannel.SavedModuleName);
                }

                if (ModuleToAdd != null)
                {
                    ModuleToAdd.Add(importChannel);
                    // The machine link is the pasted machine if there is one, else the paste owner
                    // when it is a machine, else null.
                    importChannel.Machine = (elemFromClipboard as CLMachine) ?? OwnerElement as CLMachine;
                    SetHierarchyLoaded(importChannel);
                }
            }

            if (elemFromClipboard is CLVC6000)
            {
                CLVC6000 vc = elemFromClipboard as CLVC6000;
                vc.IPAddress = vc.IPAddress; //to recalc the IP string

                // connect to the VC
                if (vc.Plant != null)
                    vc.ConnectParameters();

                // copy all parameters
                if (elemFromClipboard != null)
                    vc.CopyFrom(elemFromClipboardOrig);

                // After CopyFrom, each SMM module flagged with SmmHasMachineStateSetup rebuilds
                // its machine state setup; other entries are skipped.
                foreach (object smmObj in vc.ElementList)
                {
                    CLSMM module = smmObj as CLSMM;
                    if ((module != null) && module.ModuleFlags(EModuleFlags.SmmHasMachineStateSetup))
                        module.UpdateMachineStateSetup();
                }
            }
            else if (elemFromClipboard is CLSMM)
            {
                // copy all parameters
                if (elemFromClipboard != null)
                    (elemFromClipboard as CLSMM).CopyFrom(elemFromClipboardOrig);

                if ((elemFromClipboard as CLSMM).ModuleFlags(EModuleFlags.SmmHasMachineStateSetup))
                    (elemFromClipboard as CLSMM).UpdateMachineStateSetup();
            }
            else if (elemFromClipboard is CLResourceGroup)
            {
                // copy all parameters
                if (elemFromClipboard != null)
                    (elemFromClipboard as CLResourceGroup).CopyFrom(elemFromClipboardOrig);
            }
            else if (elemFromClipboard is CLVim)
            {
                CLVim vim = elemFromClipboard as CLVim;
                vim.IPAddress = vim.IPAddress; //to recalc the IP string

                // copy all parameters
                if (elemFromClipboard != null)
                    vim.CopyFrom(elemFromClipboardOrig);
            }
            else if (elemFromClipboard is CLMachineGroup)
            {
                // A machine group only has its loaded flags set, with no CopyFrom from the second
                // copy.
                SetMachineGroupsLoaded(elemFromClipboard as CLMachineGroup);
            }

            return 0;
        }

        /// <summary>
        /// Marks every descendant of elem loaded, depth first, but not elem itself. Entries that
        /// are not CLElementBase are skipped along with their subtrees.
        /// </summary>
        private void SetHierarchyLoaded(CLElementBase elem)
        {
            if (elem == null)
                return;

            for (int i = 0; i < elem.ElementList.Count; i++)
            {
                CLElementBase current = elem.ElementList[i] as CLElementBase;
                if (current != null)
                {
                    current.IsLoaded = true;
                    SetHierarchyLoaded(current);
                }
            }
        }

        /// <summary>
        /// After relations between elements are made, we must set all elements loaded flag to true.
        /// </summary>
        /// <param name="mg"></param>
        private void SetMachineGroupsLoaded(CLMachineGroup mg)
        {
            // Only channels directly under a machine are marked, alongside the machines themselves
            // and nested groups. mg itself is marked inside the loop, so a group with no children
            // stays unmarked.
            for (int i = 0; i < mg.ElementList.Count; i++)
            {
                CLElementBase node = mg.ElementList[i] as CLElementBase;
                if (node is CLMachine)
                {
                    CLMachine mc = node as CLMachine;
                    for (int j = 0; j < mc.ElementList.Count; j++)
                    {
                        CLChannel channel = mc.ElementList[j] as CLChannel;
                        if (channel != null)
                            channel.IsLoaded = true;
                    }
                    mc.IsLoaded = true;
                }
                else if (node is CLMachineGroup)
                {
                    SetMachineGroupsLoaded(node as CLMachineGroup);
                }
                mg.IsLoaded = true;
            }
        }

        public override bool CanRedo
        {
            get
            {
                return false;
            }
        }

        public override bool CanUndo
        {
            get
            {
                return false;
            }
        }

        public override bool InvalidateUndos
        {
            get
            {
                return true;
            }
        }
    }
}
