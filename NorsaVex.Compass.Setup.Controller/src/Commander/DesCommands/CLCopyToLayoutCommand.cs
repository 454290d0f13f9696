/*
 * Undoable command that copies one layout of each element onto another layout of the same element,
 * for example its view layout onto its SMM layout. Execute stores a copy of each target layout in
 * OldLayouts before overwriting it. Undo copies those stored layouts back. Redo runs Execute
 * again, which takes fresh copies first. Every element must implement ILayouts, or the casts
 * throw.
 */
using System;

using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.CompassSimulator;

namespace NorsaVex.Compass.Setup.Controller.Commander.DesCommands
{
    public class CLCopyToLayoutCommand : CLCommandBase
    {
        private CLMemberBase[] Elements;
        /// <summary>
        /// Indexed like Elements and filled only by Execute, so Undo needs Execute to have run
        /// first.
        /// </summary>
        private CLLayoutBase[] OldLayouts;
        private Type CopyToLayout;
        private Type CopyFromLayout;

        //Constructor
        public CLCopyToLayoutCommand(CLMemberBase[] elements, Type fromLayout, Type toLayout)
        {
            this.Elements = elements;
            this.CopyFromLayout = fromLayout;
            this.CopyToLayout = toLayout;
        }

        //Overrides 
        public override int Execute()
        {
            this.OldLayouts = new CLLayoutBase[this.Elements.Length];
            for (int i = 0; i < this.Elements.Length; i++)
            {
                CLMemberBase elem = this.Elements[i];
                CLSMMLayout smmLayout = ((ILayouts)elem).SMMLayout;
                CLViewLayout viewLayout = ((ILayouts)elem).ViewLayout;
                CLPropertyLayout propertyLayout = ((ILayouts)elem).PropertyLayout;

                // The source defaults to the SMM layout when CopyFromLayout matches none of the
                // three layout types.
                CLLayoutBase fromLayout = smmLayout;
                if (typeof(CLSMMLayout) == this.CopyFromLayout)
                    fromLayout = smmLayout;
                else if (typeof(CLViewLayout) == this.CopyFromLayout)
                    fromLayout = viewLayout;
                else if (typeof(CLPropertyLayout) == this.CopyFromLayout)
                    fromLayout = propertyLayout;

                // If CopyToLayout matches none of the three types, nothing is changed and
                // OldLayouts[i] stays null.
                if (typeof(CLSMMLayout) == this.CopyToLayout)
                {
                    // The SMM backup is made with a copying constructor, while the view and
                    // property backups are created empty and then filled with CopyFrom.
                    this.OldLayouts[i] = new CLSMMLayout(smmLayout);
                    smmLayout.CopyFrom(fromLayout);
                }
                else if (typeof(CLViewLayout) == this.CopyToLayout)
                {
                    this.OldLayouts[i] = new CLViewLayout();
                    this.OldLayouts[i].CopyFrom(viewLayout);
                    viewLayout.CopyFrom(fromLayout);
                }
                else if (typeof(CLPropertyLayout) == this.CopyToLayout)
                {
                    this.OldLayouts[i] = new CLPropertyLayout();
                    this.OldLayouts[i].CopyFrom(propertyLayout);
                    propertyLayout.CopyFrom(fromLayout);
                }
            }
            return 0;
        }
        public override int Undo()
        {
            for (int i = 0; i < this.Elements.Length; i++)
            {
                CLMemberBase elem = this.Elements[i];
                CLLayoutBase targetLayout = null;
                if (typeof(CLSMMLayout) == this.CopyToLayout)
                    targetLayout = ((ILayouts)elem).SMMLayout;
                else if (typeof(CLViewLayout) == this.CopyToLayout)
                    targetLayout = ((ILayouts)elem).ViewLayout;
                else if (typeof(CLPropertyLayout) == this.CopyToLayout)
                    targetLayout = ((ILayouts)elem).PropertyLayout;
                // A null target only comes from an unknown CopyToLayout, so skipping it also keeps
                // the null OldLayouts entry from being used.
                if (targetLayout != null)
                    targetLayout.CopyFrom(OldLayouts[i]);
            }
            return 0;
        }
        public override int Redo()
        {
            // Going through Execute refreshes the backups from the current layouts before copying
            // again.
            return Execute();
        }
    }
}
