/*
 * Extends the sparse indexed list with searches and aggregations over a tree of elements. Each
 * query walks the slots in index order, skips holes and anything that is not a CLElementBase, and
 * hands the work to each child, which may descend into its own lists. Lookups stop at the first
 * non-null hit, while alarm status, parameter gathering and name search visit every child. Rule
 * activation reaches only members owned by this list's owner. FindElementsByType gathers matches
 * depth first and then sorts them into tree order with a nested comparer that walks Owner chains.
 */
namespace NorsaVex.Compass.Setup.DataModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class CLElementList : CLListBase
    {
        public CLElementList()
            : base()
        {
            Initialize();
        }

        public CLElementList(IOwner owner)
            : base(owner)
        {
            Initialize();
        }

        private void Initialize()
        {
        }

        /// <summary>
        /// Returns the first child's non-null match. The loop condition ends the scan as soon as
        /// one child answers, so later children are never asked. Count is read once, when the loop
        /// starts.
        /// </summary>
        public virtual CLParameterBase FindParameterByLogicIndex(int nodetab, int idx)
        {
            CLParameterBase result = null;

            for (int i = Count, j = 0; j < i && result == null; j++)
            {
                if (Htable[j] is CLElementBase)
                {
                    result = (Htable[j] as CLElementBase).FindParameterByLogicIndex(nodetab, idx);
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the same first-hit scan as FindParameterByLogicIndex and passes skip unchanged to
        /// each child.
        /// </summary>
        public virtual CLElementBase FindNodeByName(CLElementBase skip, string name)
        {
            CLElementBase result = null;

            for (int i = Count, j = 0; j < i && result == null; j++)
            {
                if (Htable[j] is CLElementBase)
                {
                    result = (Htable[j] as CLElementBase).FindNodeByName(skip, name);
                }
            }

            return result;
        }

        public virtual CLElementBase FindNodeByKey(string key)
        {
            CLElementBase result = null;

            for (int i = Count, j = 0; j < i && result == null; j++)
            {
                if (Htable[j] is CLElementBase)
                {
                    result = (Htable[j] as CLElementBase).FindNodeByKey(key);
                }
            }

            return result;
        }

        /// <summary>
        /// Takes the highest state reported by any element child, comparing the enum by its
        /// underlying value. An empty list, or one with no element children, yields Undef. The
        /// setter accepts any value and discards it.
        /// </summary>
        public virtual EAlarmStates AlarmStatus
        {
            get
            {
                EAlarmStates result = EAlarmStates.Undef;

                for (int i = Count, j = 0; j < i; j++)
                {
                    if (Htable[j] is CLElementBase)
                    {
                        EAlarmStates es = (Htable[j] as CLElementBase).AlarmStatus;

                        if (result < es)
                        {
                            result = es;
                        }
                    }
                }
                return result;
            }
            set
            { }
        }

        /// <summary>
        /// Appends each child's parameters to the caller's list in slot order. The list is filled
        /// in place and not replaced here.
        /// </summary>
        internal virtual void RecursiveParameters(ref ArrayList parameters)
        {
            for (int i = Count, j = 0; j < i; j++)
            {
                if (Htable[j] is CLElementBase)
                {
                    (Htable[j] as CLElementBase).RecursiveParameters(ref parameters);
                }
            }
        }

        internal virtual void ActivateRules()
        {
            // foreach casts every slot to CLElementBase. Holes come back as null, so the loop
            // tests for null.
            foreach (CLElementBase elem in this)
            {
                // Only members owned by this list's owner are activated. Members added by
                // reference are handled by whichever element owns them.
                if (elem != null
                && elem.Owner == this.Owner)
                {
                    elem.ActivateRules();
                }
            }
        }

        internal virtual void DeactivateRules()
        {
            foreach (CLElementBase elem in this)
            {
                if (elem != null
                && elem.Owner == this.Owner)
                {
                    elem.DeactivateRules();
                }
            }
        }

        /// <summary>
        /// Example: roots A (index 0) and B (index 1), with A holding A0 and A1. A query that
        /// matches all four returns A, A0, A1, B, whatever order the collection step found them in.
        /// </summary>
        public ArrayList FindElementsByType(Type elementType, bool nonRecursive = false)
        {
            ArrayList _result = new ArrayList();
            CollectElements(_result, elementType, nonRecursive);
            _result.Sort(new ElementIndexSorter());
            return _result;
        }

        private void CollectElements(ArrayList result, Type elementType, bool nonRecursive = false)
        {
            foreach (CLElementBase _node in this)
            {
                if (_node != null)
                {
                    if (elementType.IsInstanceOfType(_node))
                        result.Add(_node);
                    // Descends into nested element lists and, for channels, into their machine
                    // state lists too. nonRecursive limits the search to this list's direct
                    // members.
                    if (!nonRecursive && _node.ElementList != null)
                        _node.ElementList.CollectElements(result, elementType, nonRecursive);
                    if (!nonRecursive && _node is CLChannel && (_node as CLChannel).MachineStateList != null)
                        (_node as CLChannel).MachineStateList.CollectElements(result, elementType, nonRecursive);
                }
            }
        }

        /// <summary>
        /// Unlike FindNodeByName, this searches every child and concatenates all matches in slot
        /// order.
        /// </summary>
        public IEnumerable<CLElementBase> SearchNodeByName(CLElementBase skip, string searchString)
        {
            List<CLElementBase> results = new List<CLElementBase>();

            for (int i = Count, j = 0; j < i; j++)
            {
                if (Htable[j] is CLElementBase)
                {
                    results.AddRange((Htable[j] as CLElementBase).SearchNodeByName(skip, searchString));
                }
            }
            return results;
        }

        /// <summary>
        /// Orders elements as a depth-first walk of the tree would. Parents come before their
        /// children, siblings are ordered by Index, and other pairs are ordered by their nearest
        /// differing ancestors.
        /// </summary>
        class ElementIndexSorter : IComparer
        {
            #region IComparer Members

            public int Compare(object x, object y)
            {
                return CompareElement(x as CLElementBase, y as CLElementBase);
            }

            private int CompareElement(CLElementBase ebx, CLElementBase eby)
            {
                // Nulls, non-elements and an element compared with itself all count as equal.
                if (ebx != null && eby != null && ebx != eby)
                {
                    int dx = Depth(ebx), dy = Depth(eby);
                    if (dx != dy)
                    {
                        // Lift the deeper element to the other's depth; an ancestor sorts before its descendants.
                        bool xDeeper = dx > dy;
                        CLElementBase ax = ebx, ay = eby;
                        for (; dx > dy; dx--) ax = ax.Owner as CLElementBase;
                        for (; dy > dx; dy--) ay = ay.Owner as CLElementBase;
                        int a = CompareElement(ax, ay);
                        // Example: comparing A with its child A1 lifts A1 to A. The recursive
                        // compare then gives 0, and because x is the shallower element the result
                        // is -1.
                        return a != 0 ? a : (xDeeper ? 1 : -1);
                    }

                    // At equal depth the owners decide first. Top-level elements have no element
                    // owner, so CompareElement(null, null) gives 0 and their Index decides.
                    int c = CompareElement(ebx.Owner as CLElementBase, eby.Owner as CLElementBase);

                    if (c != 0)
                        return c;

                    return ebx.Index - eby.Index;
                }
                return 0;
            }

            /// <summary>
            /// Counts the CLElementBase ancestors reached through Owner. A top-level element has
            /// depth 0.
            /// </summary>
            private static int Depth(CLElementBase e)
            {
                int d = 0;
                while ((e = e.Owner as CLElementBase) != null)
                    d++;
                return d;
            }
            #endregion
        }
    }
}
