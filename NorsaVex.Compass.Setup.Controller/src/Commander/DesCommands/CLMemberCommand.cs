/*
 * Undoable commands for the layout data of members: clearing a member's place in one of its three
 * layouts, moving and resizing grid layouts, setting a layout property by name through reflection,
 * and setting the caption on every non-empty layout. Each Execute saves the old values before
 * writing, Undo writes them back, and Redo writes the new values again, so Undo needs a prior
 * Execute. The layout delete also removes a member from its owner once none of its SMM, view and
 * property layouts holds a place. It records the owner and position so that Undo can reinsert the
 * member.
 */
using System;
using System.Collections.Generic;
using NorsaVex.Compass.Setup.DataModel;
using System.Drawing;

namespace NorsaVex.Compass.Setup.Controller.Commander.DesCommands
{
    /// <summary>
    /// DeleteFromLayout selects which of the SMM, view or property layout is cleared on every
    /// element.
    /// </summary>
    public class CLDeleteLayoutCommand : CLCommandBase
    {
        private CLMemberBase[] Elements;
        private System.Collections.Hashtable Owners;
        private CLLayoutBase[] OldLayouts;
        private Type DeleteFromLayout;

        public CLDeleteLayoutCommand(CLMemberBase[] elements, Type fromLayout)
        {
            Elements = elements;
            DeleteFromLayout = fromLayout;
            Owners = new System.Collections.Hashtable();
        }

        public override int Execute()
        {
            // The table is cleared because Redo reruns Execute; Hashtable.Add throws on a
            // duplicate key, so a second run would otherwise fail on members removed the first
            // time.
            Owners.Clear();

            OldLayouts = new CLLayoutBase[Elements.Length];
            for (int i = 0; i < Elements.Length; i++)
            {
                CLMemberBase member = Elements[i];
                ILayouts layouts = member as ILayouts;

                CLLayoutBase old = null;

                if (typeof(CLSMMLayout) == DeleteFromLayout)
                {
                    // The SMM layout is copied with a copy constructor and the others with
                    // CopyFrom into a new instance. Each snapshot is taken before Clear so Undo
                    // can restore it.
                    OldLayouts[i] = new CLSMMLayout(layouts.SMMLayout);
                    old = layouts.SMMLayout;
                }
                else if (typeof(CLViewLayout) == DeleteFromLayout)
                {
                    OldLayouts[i] = new CLViewLayout();
                    OldLayouts[i].CopyFrom(layouts.ViewLayout);
                    old = layouts.ViewLayout;
                }
                else if (typeof(CLPropertyLayout) == DeleteFromLayout)
                {
                    OldLayouts[i] = new CLPropertyLayout();
                    OldLayouts[i].CopyFrom(layouts.PropertyLayout);
                    old = layouts.PropertyLayout;
                }

                old.Clear();

                // The member is removed only when all three layouts are empty after the clear. For
                // example, clearing the view layout of a member still placed in its property
                // layout leaves it with its owner.
                if (layouts.SMMLayout.IsEmpty && layouts.ViewLayout.IsEmpty && layouts.PropertyLayout.IsEmpty)
                { // ei ole sijaintia v채lilehdill채
                    System.Collections.ArrayList ownerIdx = new System.Collections.ArrayList();
                    // luo lista, jossa on omistaja ja indeksi
                    ownerIdx.Add(member.Owner);
                    // The index is read before Remove, so it is the position Undo reinserts the
                    // member at.
                    ownerIdx.Add(member.Index);
                    // lis채채 hashtablen avaimen arvoksi lista, jossa omistaja ja indeksi
                    Owners.Add(member, ownerIdx);

                    member.Owner.Remove(member);
                }
            }
            return 0;
        }

        public override int Undo()
        {
            for (int i = 0; i < Elements.Length; i++)
            {
                CLMemberBase member = Elements[i];
                // The member is reinserted first, at the recorded index, and then the saved layout
                // is copied back into the live layout object.
                if (Owners.ContainsKey(member))
                {
                    System.Collections.ArrayList ownerIdx = Owners[member] as System.Collections.ArrayList;
                    IOwner owner = ownerIdx[0] as IOwner;
                    int index = (int)ownerIdx[1];
                    owner.Insert(index, member);
                }

                CLLayoutBase old = null;

                if (typeof(CLSMMLayout) == DeleteFromLayout)
                {
                    old = ((ILayouts)member).SMMLayout;
                }
                else if (typeof(CLViewLayout) == DeleteFromLayout)
                {
                    old = ((ILayouts)member).ViewLayout;
                }
                else if (typeof(CLPropertyLayout) == DeleteFromLayout)
                {
                    old = ((ILayouts)member).PropertyLayout;
                }

                old.CopyFrom(OldLayouts[i]);
            }
            return 0;
        }

        public override int Redo()
        {
            return Execute();
        }
    }

    public class CLLayoutMoveCommand : CLCommandBase
    {
        private Point oldLocation;
        private Point newLocation;
        private ILayout remLayout;

        public CLLayoutMoveCommand(Point p, ILayout layout)
        {
            remLayout = layout;
            newLocation = p;
        }

        public override int Execute()
        {
            // The old location is captured at execute time, so Undo returns the layout to where it
            // was just before this run. The size command below works the same way.
            oldLocation = remLayout.GridLocation;
            remLayout.GridLocation = newLocation;

            return 0;
        }

        public override int Undo()
        {
            remLayout.GridLocation = oldLocation;

            return 0;
        }

        public override int Redo()
        {
            remLayout.GridLocation = newLocation;

            return 0;
        }
    }

    public class CLLayoutSizeCommand : CLCommandBase
    {

        private Size oldSize;
        private Size newSize;
        private ILayout remLayout;

        public CLLayoutSizeCommand(Size s, ILayout layout)
        {
            remLayout = layout;
            newSize = s;
        }

        public override int Execute()
        {
            oldSize = remLayout.GridSize;
            remLayout.GridSize = newSize;

            return 0;
        }

        public override int Undo()
        {
            remLayout.GridSize = oldSize;

            return 0;
        }

        public override int Redo()
        {
            remLayout.GridSize = newSize;

            return 0;
        }
    }

    /// <summary>
    /// Sets a public property named PropertyName on a layout through reflection. The PropertyInfo
    /// found in Execute is reused by Undo and Redo. A null layout makes Execute return -1 without
    /// setting anything.
    /// </summary>
    public class CLLayoutCommand : CLCommandBase
    {
        object NewValue;
        object OldValue;
        string PropertyName;
        CLLayoutBase Layout;
        System.Reflection.PropertyInfo Property;

        public CLLayoutCommand(object val, string propName, CLLayoutBase lay)
        {
            Layout = lay;
            NewValue = val;
            PropertyName = propName;
        }

        public override int Execute()
        {
            if (Layout == null)
            {
                return -1;
            }
            Type t = Layout.GetType();
            // The property is looked up on the layout's runtime type, so properties declared on
            // derived layout classes are found.
            Property = t.GetProperty(PropertyName);
            OldValue = Property.GetValue(Layout, null);
            Property.SetValue(Layout, NewValue, null);
            return 0;
        }

        public override int Undo()
        {
            Property.SetValue(Layout, OldValue, null);
            return 0;
        }

        public override int Redo()
        {
            Property.SetValue(Layout, NewValue, null);
            return 0;
        }
    }

    /// <summary>
    /// Caption-layout-muutosten muistava ja palauttava komento
    /// </summary>

    public class CLCaptionLayoutCommand : CLCommandBase
    {
        private const String PropertyName = "Caption";
        object NewValue;
        object OldValue;
        /// <summary>
        /// Pairs each changed layout with its previous caption, so Undo restores every layout to
        /// its own old value.
        /// </summary>
        List<KeyValuePair<CLLayoutBase, object>> OldValues = new List<KeyValuePair<CLLayoutBase, object>>();
        ILayouts Layouts;

        public CLCaptionLayoutCommand(object val, ILayouts lays)
        {
            Layouts = lays;
            NewValue = val;
        }

        public override int Execute()
        {
            // The list is cleared so that running Execute again does not keep pairs from an
            // earlier run.
            OldValues.Clear();
            foreach (CLLayoutBase lay in Layouts.Layouts)
            {
                if (!lay.IsEmpty)
                {
                    System.Reflection.PropertyInfo p = lay.GetType().GetProperty(PropertyName);
                    // Each layout's old caption is kept with it, so Undo restores each one.
                    OldValue = p.GetValue(lay, null);
                    OldValues.Add(new KeyValuePair<CLLayoutBase, object>(lay, OldValue));
                    p.SetValue(lay, NewValue, null);
                }
            }
            return 0;
        }

        public override int Undo()
        {
            foreach (KeyValuePair<CLLayoutBase, object> entry in OldValues)
            {
                System.Reflection.PropertyInfo p = entry.Key.GetType().GetProperty(PropertyName);
                p.SetValue(entry.Key, entry.Value, null);
            }
            return 0;
        }

        public override int Redo()
        {
            // Redo tests the layouts' current emptiness rather than the set changed in Execute,
            // and it does not capture old captions again.
            foreach (CLLayoutBase lay in Layouts.Layouts)
            {
                if (!lay.IsEmpty)
                {
                    System.Reflection.PropertyInfo p = lay.GetType().GetProperty(PropertyName);
                    p.SetValue(lay, NewValue, null);
                }
            }
            return 0;
        }


    }
}
