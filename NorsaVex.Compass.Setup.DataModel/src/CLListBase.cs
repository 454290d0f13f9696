/*
 * Implements an owned, sparse list of members stored in a Hashtable keyed by slot index. Count is
 * one past the highest key, and empty slots read as null. Insert and Move make room by shifting
 * existing members one slot toward a free position; each shifted member gets a new Index and
 * raises Removing, Removed and Inserted through CollectionChanged. Members added with Insert take
 * this list's owner, while InsertRef members keep theirs. Reference handling and Clear touch only
 * owned members, whereas modified flags, errors, XML saving and copying cover every member.
 */
namespace NorsaVex.Compass.Setup.DataModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using XmlTransmitter;

    public class CLListBase : CLMemberBase, IList
    {
        /// <summary>
        /// Maps slot index to member. A key may be absent or map to null; both read as an empty
        /// slot.
        /// </summary>
        protected Hashtable Htable;
        /// <summary>
        /// One past the highest key in Htable. Inserts set it directly, while Move and Remove
        /// rebuild it with Recount.
        /// </summary>
        protected int _Count;

        public CLListBase()
            : base()
        {
            Initialize();
        }

        public CLListBase(IOwner owner)
            : base()
        {
            Initialize();
            _Owner = owner;
        }

        private void Initialize()
        {
            Htable = new Hashtable();
        }


        public override void CreateReferences()
        {
            base.CreateReferences();

            // Only members owned by this list's owner are cascaded to, so members added with
            // InsertRef are skipped.
            foreach (IMember member in this)
            {
                if (member != null
                && member.Owner == this.Owner)
                {
                    member.CreateReferences();
                }
            }
        }

        public override void UpdateReferences()
        {
            base.UpdateReferences();

            foreach (IMember member in this)
            {
                if (member != null
                && member.Owner == this.Owner)
                {
                    member.UpdateReferences();
                }
            }
        }

        public override void ReleaseReferences()
        {
            // Children are released before the base, the reverse of the order used for creating
            // and updating references.
            foreach (IMember member in this)
            {
                if (member != null
                && member.Owner == this.Owner)
                {
                    member.ReleaseReferences();
                }
            }

            base.ReleaseReferences();
        }

        public override CLElementBase Root
        {
            get
            {
                if (_Owner != null)
                    return _Owner.Root;
                return null;
            }
        }


        public override void SaveToXml(CLXmlElement element)
        {
            // Two passes put every machine group and machine ahead of all other members in the
            // output, with each pass in slot order.
            foreach (IMember member in this)
            {
                if (member != null)
                {
                    if (member is CLMachineGroup || member is CLMachine)
                        member.SaveToXml(element);
                }
            }
            foreach (IMember member in this)
            {
                if (member != null)
                {
                    if (!(member is CLMachineGroup) && !(member is CLMachine))
                        member.SaveToXml(element);
                }
            }
        }


        public override bool IsModified
        {
            get
            {
                // True if any member reports a change; otherwise this list's own flag decides,
                // which insert, move, remove and clear set.
                foreach (IMember member in this)
                {
                    if (member != null
                    && member.IsModified)
                    {
                        return true;
                    }
                }
                return _ModifiedFlag;
            }
        }


        public override void ClearModified()
        {
            foreach (IMember member in this)
            {
                if (member != null)
                {
                    member.ClearModified();
                }
            }
            _ModifiedFlag = false;
        }


        public override bool IsDeviceModified
        {
            get
            {
                foreach (IMember member in this)
                {
                    if (member != null)
                    {
                        if (member.IsDeviceModified)
                        {
                            return true;
                        }
                    }
                }
                return _DeviceModifiedFlag;
            }
        }


        public override void ClearDeviceModified()
        {
            foreach (IMember member in this)
            {
                if (member != null)
                {
                    member.ClearDeviceModified();
                }
            }
            _DeviceModifiedFlag = false;
        }


        public override bool IsLayoutModified
        {
            get
            {
                foreach (IMember member in this)
                {
                    if (member != null
                    && member.IsLayoutModified)
                    {
                        return true;
                    }
                }
                return _LayoutModifiedFlag;
            }
        }


        public override void ClearLayoutModified()
        {
            foreach (IMember member in this)
            {
                if (member != null)
                {
                    member.ClearLayoutModified();
                }
            }
            _LayoutModifiedFlag = false;
        }


        public override EParameterErrors ErrorCode
        {
            get
            {
                // Result only ever moves below 0 and max only above it, so any negative code wins
                // over every positive one. Codes 2, -1 and 5 give -1; codes 2 and 5 give 5; an
                // empty list gives 0.
                EParameterErrors Result = 0;
                EParameterErrors max = 0;
                EParameterErrors ec = 0;

                foreach (IMember member in this)
                {
                    if (member != null)
                    {
                        ec = member.ErrorCode;

                        if (Result > ec)
                            Result = ec;
                        if (max < ec)
                            max = ec;
                    }
                }
                if ((int)Result < 0)
                    return Result;
                return max;
            }
        }

        public override bool CanCopy(CLMemberBase source, out string reason)
        {
            CLListBase slist = source as CLListBase;
            reason = null;

            // A null source, or a source that is not a list, ends here with this message.
            if (slist == null)
            {
                reason = "Paste Settings disabled: Source element is empty.";
                return false;
            }

            int c = this.Count;

            if (c != slist.Count)
            {
                reason = "Paste Settings disabled: Source element has a different structure.";
                return false;
            }

            for (int i = 0; i < c; i++)
            {
                // Slots are compared pairwise. Two empty slots pass, two members recurse into
                // CanCopy, and any other pairing counts as a structure mismatch.
                if (this.Htable[i] != null || slist.Htable[i] != null)
                {
                    if (this.Htable[i] is CLMemberBase && slist.Htable[i] is CLMemberBase)
                    {
                        if (!(this.Htable[i] as CLMemberBase).CanCopy(slist.Htable[i] as CLMemberBase, out reason))
                            return false;
                    }
                    else
                    {
                        reason = "Paste Settings disabled: Source element has a different structure.";
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the same checks as CanCopy but throws instead of returning a reason, copying slot
        /// by slot. A failure partway through leaves the earlier slots already copied.
        /// </summary>
        public override void CopyFrom(CLMemberBase source)
        {
            CLListBase slist = source as CLListBase;

            if (slist == null)
                throw new Exception("Source list argument is a null reference");

            int c = this.Count;

            if (c != slist.Count)
                throw new Exception("Source list length differs from target list length");

            for (int i = 0; i < c; i++)
            {
                if (this.Htable[i] != null || slist.Htable[i] != null)
                {
                    if (this.Htable[i] is CLMemberBase && slist.Htable[i] is CLMemberBase)
                    {
                        (this.Htable[i] as CLMemberBase).CopyFrom(slist.Htable[i] as CLMemberBase);
                    }
                    else
                    {
                        throw new Exception("Source list element can not be copied to target list");
                    }
                }
            }
        }


        public virtual IEnumerator GetEnumerator()
        {
            return new CLListBaseEnumerator(this);
        }


        public virtual int Count
        {
            get { return _Count; }
        }

        /// <summary>
        /// Keys whose value was set to null still count toward Count. Only removing the highest
        /// keys shrinks it; removing a middle key leaves a hole.
        /// </summary>
        private void Recount()
        {
            _Count = 0;
            foreach (int key in Htable.Keys)
            {
                if (_Count <= key)
                {
                    _Count = key + 1;
                }
            }
        }

        public virtual IMember this[int index]
        {
            get
            {
                // An out-of-range index gives null instead of throwing, the same as a hole.
                if (index >= 0 && index < _Count)
                    return (IMember)(Htable[index]);
                return null;
            }
        }


        public virtual int IndexOf(IMember member)
        {
            if (member == null)
                return -1;

            // Linear scan using reference equality, so each lookup costs one pass over all
            // entries.
            foreach (DictionaryEntry kvp in Htable)
            {
                if (kvp.Value == member)
                {
                    return (int)(kvp.Key);
                }
            }

            return -1;
        }

        /// <summary>
        /// Uses the same search as IndexOf.
        /// </summary>
        public virtual int RefIndexOf(IMember member)
        {
            if (member == null)
                return -1;

            foreach (DictionaryEntry kvp in Htable)
            {
                if (kvp.Value == member)
                {
                    return (int)(kvp.Key);
                }
            }

            return -1;
        }

        public virtual void Add(IMember member)
        {
            // An index of -1 tells _Insert to append at Count.
            Insert(-1, member);
        }

        public virtual void AddRef(IMember member)
        {
            InsertRef(-1, member);
        }

        public virtual void Insert(int index, IMember member)
        {
            _Insert(index, member, true);
        }

        public virtual void InsertRef(int index, IMember member)
        {
            _Insert(index, member, false);
        }

        /// <summary>
        /// Null members are ignored and duplicates are rejected. A negative index appends. An
        /// occupied index makes room by finding the first empty slot at or after it and moving
        /// every member in between up by one. Example: slots A, B, empty, D with Insert(0, X) finds
        /// slot 2, moves B to 2 and A to 1, and ends as X, A, B, D. An empty index past Count grows
        /// Count and leaves the slots in between as holes.
        /// </summary>
        private void _Insert(int index, IMember member, bool setOwner)
        {
            if (member == null)
                return;

            if (this.IndexOf(member) >= 0)
                throw new ArgumentException("Element is already a member of this list");

            if (index < 0)
            {
                index = _Count++;
            }
            else if (Htable[index] != null)
            {
                int i = index;

                while (Htable[i] != null)
                    i++;

                // The free slot may lie at or past Count, in which case the list grows to include
                // it.
                if (i >= Count)
                    _Count = i + 1;

                IMember tmpmmbr = null;

                while (i > index)
                {
                    tmpmmbr = ((IMember)(Htable[i - 1]));

                    // Each shift raises Removing and Removed for the old slot and Inserted for the
                    // new one, so listeners see it as a move.
                    OnRemoving(i - 1, tmpmmbr);
                    Htable[i] = tmpmmbr;
                    Htable[i - 1] = null;
                    OnRemoved(i - 1, tmpmmbr);
                    tmpmmbr.Index = i;
                    OnInserted(i, tmpmmbr);
                    i--;
                }

                Htable[index] = null;
            }
            else if (index >= Count)
            {
                _Count = index + 1;
            }


            if (Htable[index] != null)
                throw new ArgumentException("Could not free the requested position in list");

            Htable[index] = member;

            _ModifiedFlag = true;

            // InsertRef skips this step, so the member stays owned elsewhere and the
            // owner-filtered cascades leave it alone.
            if (setOwner)
                member.Owner = this.Owner;

            OnInserted(index, member);
        }

        /// <summary>
        /// Takes the member out of its slot. If the target is occupied, the members between the old
        /// and new position shift one step back toward the vacated slot. Example: A, B, C, D with
        /// Move(A, 2) moves B to 0 and C to 1, giving B, C, A, D. An empty target is simply filled,
        /// leaving the old slot as a hole.
        /// </summary>
        public virtual void Move(IMember member, int index)
        {
            if (member == null)
                return;

            int oldindex = this.IndexOf(member);

            if (oldindex < 0)
                throw new ArgumentException("Object is not a member of this list.");

            // The list is marked modified even when the member already sits at the target index.
            _ModifiedFlag = true;

            if (oldindex == index)
                return;

            OnRemoving(oldindex, member);
            Htable.Remove(oldindex);
            OnRemoved(oldindex, member);

            if (Htable[index] != null)
            {
                int i = 0;
                IMember tmpmmbr = null;

                if (oldindex < index)
                {
                    i = oldindex;

                    while (i < index)
                    {
                        tmpmmbr = ((IMember)(Htable[i + 1]));
                        // Holes in the shifted range are carried along as null, without raising
                        // events.
                        if (tmpmmbr != null)
                            OnRemoving(i + 1, tmpmmbr);
                        Htable[i + 1] = null;
                        Htable[i] = tmpmmbr;
                        if (tmpmmbr != null)
                        {
                            OnRemoved(i + 1, tmpmmbr);
                            tmpmmbr.Index = i;
                            OnInserted(i, tmpmmbr);
                        }
                        i++;
                    }

                    Htable[i] = null;
                }
                else
                {
                    i = oldindex;

                    while (i > index)
                    {
                        tmpmmbr = ((IMember)(Htable[i - 1]));
                        if (tmpmmbr != null)
                            OnRemoving(i - 1, tmpmmbr);
                        Htable[i - 1] = null;
                        Htable[i] = tmpmmbr;
                        if (tmpmmbr != null)
                        {
                            OnRemoved(i - 1, tmpmmbr);
                            tmpmmbr.Index = i;
                            OnInserted(i, tmpmmbr);
                        }
                        i--;
                    }

                    Htable[i] = null;
                }
            }

            if (Htable[index] != null)
                throw new ArgumentException("Could not free the requested position in list");

            Htable[index] = member;
            member.Index = index;

            // Recount is needed because the target may lie past Count, or the vacated slot may
            // have been the last one.
            Recount();

            OnInserted(index, member);
        }

        public virtual void Remove(IMember member)
        {
            if (member == null)
                return;

            int index = this.IndexOf(member);

            if (index < 0)
                throw new ArgumentException("Element not found in this list");

            _ModifiedFlag = true;

            OnRemoving(index, member);

            // A member held by reference keeps its owner when it is removed.
            if (member.Owner == this.Owner)
                member.Owner = null;

            // The key is removed rather than set to null, so Recount can shrink Count when the
            // last slot is emptied.
            Htable.Remove(index);

            OnRemoved(index, member);

            Recount();
        }

        public override void Clear()
        {
            _ModifiedFlag = true;

            // Owned members lose their owner before the table is emptied. Listeners then get a
            // single Refresh instead of one removal per member.
            foreach (IMember member in this)
            {
                if (member != null
                && member.Owner == this.Owner)
                {
                    member.Owner = null;
                }
            }
            Htable.Clear();
            base.Clear();

            _Count = 0;

            OnClearComplete();
        }


        /// <summary>
        /// Raised with this list as sender. The arguments carry the list's owner rather than the
        /// list, plus the member and slot where they apply.
        /// </summary>
        public event ExtendedCollectionChangeEventHandler CollectionChanged;

        protected virtual void OnCollectionChanged(CLExtendedCollectionChangeEventArgs ev)
        {
            if (CollectionChanged != null)
                CollectionChanged(this, ev);
        }

        protected virtual void OnClearComplete()
        {
            CLExtendedCollectionChangeEventArgs ev =
                new CLExtendedCollectionChangeEventArgs(ECollectionChangeAction.Refresh, this.Owner, null);

            OnCollectionChanged(ev);
        }

        protected virtual void OnInserted(int index, object value)
        {
            CLExtendedCollectionChangeEventArgs ev =
                new CLExtendedCollectionChangeEventArgs(ECollectionChangeAction.Added, this.Owner, value, index);

            OnCollectionChanged(ev);
        }

        protected virtual void OnRemoving(int index, object value)
        {
            CLExtendedCollectionChangeEventArgs ev =
                new CLExtendedCollectionChangeEventArgs(ECollectionChangeAction.Removing, this.Owner, value, index);

            OnCollectionChanged(ev);
        }

        protected virtual void OnRemoved(int index, object value)
        {
            CLExtendedCollectionChangeEventArgs ev =
                new CLExtendedCollectionChangeEventArgs(ECollectionChangeAction.Removed, this.Owner, value, index);

            OnCollectionChanged(ev);
        }
    }
}
