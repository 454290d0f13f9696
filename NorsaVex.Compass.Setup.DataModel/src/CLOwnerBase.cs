/*
 * An owner whose child list for a given member is chosen by ListOf, which returns null here, so
 * derived owners override it to route members to their lists. IndexOf, Insert, Move and Remove all
 * go through ListOf. Null members are ignored. When no list applies, Insert, Move and Remove throw
 * NotImplementedException, while IndexOf returns -1. Add passes -1 as the index, leaving its
 * meaning to the returned list.
 */
using System;
using System.Collections;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
    public class CLOwnerBase : CLMemberBase, IOwner
    {
        public CLOwnerBase()
         : base()
        {
            Initialize();
        }

        private void Initialize()
        {
        }

        public virtual IList ListOf(IMember member) { return null; }
        public virtual int IndexOf(IMember member) 
        {
            IList lst = ListOf(member);
            if (lst != null)
                return lst.IndexOf(member);
            return -1;
        }
        public virtual void Add(IMember member) { Insert(-1, member); }
        public virtual void Insert(int index, IMember member)
        {
            if (member == null) return;
            IList lst = ListOf(member);
            if (lst != null)
                lst.Insert(index, member);
            else
                throw new NotImplementedException("This class data type cannot be handled here.");
        }
        public virtual void Move(IMember member, int index)
        {
            if (member == null) return;
            IList lst = ListOf(member);
            if (lst != null)
            {
                // A member found in no list of this owner is removed from its current owner first,
                // if it has one, and then inserted here. A member already in this owner's list is
                // moved within that list.
                if (IndexOf(member) < 0) 
                {
                    // Not found in the current list, find it in another list and remove it there.
                    if (member.Owner != null)
                        member.Owner.Remove(member);
                    Insert(index, member);
                }
                else
                    lst.Move(member, index);
            }
            else    
                throw new NotImplementedException("This class data type cannot be handled here.");
        }
        public virtual void Remove(IMember member) 
        { 
            if (member == null) return;
            IList lst = ListOf(member);
            if (lst != null)
                lst.Remove(member);
            else
                throw new NotImplementedException("This class data type cannot be handled here.");
        }
    }
}
