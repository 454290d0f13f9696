/*
 * Overwrites an existing element with the contents of a clipboard element of the given type, while
 * keeping the element's name. For matching VC6000 or SMM pairs, SMM channel task assignments are
 * copied first through CLDBChannelTaskHelper. CopyFrom then copies the rest, the saved name is
 * written back, and derived values on VC6000 and SMM targets are recomputed. The paste cannot be
 * undone or redone and reports InvalidateUndos as true.
 */
using System;
using System.Linq;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.Controller.Helper;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    public class CLPasteContentsCommand : CLCommandBase
    {
        private CLElementBase TargetElement = null;
        private Type SourceElementType = null;

        public CLPasteContentsCommand(CLElementBase targetElem, Type typ)
            : base()
        {
            TargetElement = targetElem;
            SourceElementType = typ;
        }

        public override int Execute()
        {
            // clone element from clipboard
            CLElementBase elemFromClipboard = Ctrl.ClipboardHandler.GetElementFromClipboard(SourceElementType);

            // Returns -1 when the clipboard holds no element of the requested type, leaving the
            // target untouched.
            if (elemFromClipboard == null)
                return -1;

            if (elemFromClipboard is CLVC6000 && TargetElement is CLVC6000)
            {
                foreach (CLSMM srcSmm in elemFromClipboard.ElementList)
                {
                    if (srcSmm != null)
                    {
                        // Source and target SMMs are paired by position. For example, a source SMM
                        // with Index 2 is matched with the target's ElementList[2]. The pair is
                        // skipped when that entry is not an SMM or the source lacks
                        // SmmHasTaskAssignment.
                        CLSMM destSmm = TargetElement.ElementList[srcSmm.Index] as CLSMM;
                        if ((destSmm != null) && srcSmm.ModuleFlags(EModuleFlags.SmmHasTaskAssignment))
                            CLDBChannelTaskHelper.CopySMMChannelTaskAssignments(srcSmm, destSmm);
                    }
                }
            }
            else if (elemFromClipboard is CLSMM && TargetElement is CLSMM)
            {
                CLSMM srcSmm = elemFromClipboard as CLSMM;
                CLSMM destSmm = TargetElement as CLSMM;
                if (srcSmm.ModuleFlags(EModuleFlags.SmmHasTaskAssignment))
                    CLDBChannelTaskHelper.CopySMMChannelTaskAssignments(srcSmm, destSmm);
            }

            // paste contents of the clipboard element onto the node
            string name = TargetElement.NodeName;

            // CopyFrom also overwrites NodeName, which is why the name was read first.
            TargetElement.CopyFrom(elemFromClipboard);

            // name mustn't be copied; name will be given by input dialog at element creation
            TargetElement.NodeName = name;

            if (elemFromClipboard is CLVC6000)
            {
                CLVC6000 vc = TargetElement as CLVC6000;
                if (vc != null)
                {
                    vc.IPAddress = vc.IPAddress; // to recalc IP string
                    foreach (CLSMM smmModule in TargetElement.ElementList)
                    {
                        if (smmModule != null)
                        {
                            // Writing EquipmentId back to itself runs its setter again for each
                            // SMM after the copy, alongside the IP recalculation above.
                            smmModule.EquipmentId = smmModule.EquipmentId;
                            if (smmModule.ModuleFlags(EModuleFlags.SmmHasMachineStateSetup))
                                smmModule.UpdateMachineStateSetup();
                        }
                    }
                }
            }
            else if (elemFromClipboard is CLSMM)
            {
                CLSMM smm = TargetElement as CLSMM;
                // The single-SMM case checks the HasMachineStateSetup property rather than the
                // module flag used in the VC6000 branch.
                if (smm != null && smm.HasMachineStateSetup)
                    smm.UpdateMachineStateSetup();
            }

            return 0;
        }

        #region CanRedo/CanUndo/InvalidateUndos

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

        #endregion
    }
}
