/*
 * Keeps parameters keyed by name in the inherited Htable and also offers them in an order held in
 * _Sorted. Inserting, removing or clearing empties _Sorted. The Sorted property rebuilds it on
 * next use: it sorts by name, then moves each parameter behind the one it DependsOn. Positional
 * access, IndexOf and enumeration through CLParameterListEnumerator all read that order, while
 * name lookups go straight to Htable. The list subscribes to each member's name and value events,
 * so a rename rekeys Htable and a value change is re-raised as ParameterValueChanged with the
 * list's Owner as sender.
 */
using System;
using System.Collections;
using System.Linq;

namespace NorsaVex.Compass.Setup.DataModel
{
	public class CLParameterList : CLListBase
	{
		/// <summary>
		/// Cache of Htable's values in sorted order, read through Sorted; an empty cache means it
		/// must be rebuilt.
		/// </summary>
		protected ArrayList _Sorted = new ArrayList();

		public CLParameterList()
		{
			Initialize();
		}

		public CLParameterList(IOwner owner)
			: base(owner)
		{
			Initialize();
		}

		private void Initialize()
		{
		}

		#region Methods of IMemberList

		public override IEnumerator GetEnumerator()
		{
			return (new CLParameterListEnumerator(this));
		}

		#endregion Methods of IMemberList

		#region Properties

		public override Int32 Count
		{
			get
			{
				return (Htable.Count);
			}
		}

		//
		// Use special [..] properties instead of the regular Item property
		//

		public new CLParameterBase this[Int32 index]
		{
			get
			{
				// Positions refer to the Sorted order, which is rebuilt after every insert or
				// removal; out-of-range indexes give null instead of throwing.
				if ((index >= 0) && (index < Count))
				{
					return (Sorted[index] as CLParameterBase);
				}

				return (null);
			}
		}

		public CLParameterBase this[Enum name]
		{
			get
			{
				// The enum member's name is the key, so a member Offset finds the parameter named
				// "Offset".
				string n = name.ToString();

				if (string.IsNullOrEmpty(n))
				{
					return (null);
				}

				return (this[n]);
			}
		}

		public CLParameterBase this[String name]
		{
			get
			{
				if (Htable.ContainsKey(name))
				{
					return (Htable[name] as CLParameterBase);
				}

				return (null);
			}
		}

		#endregion

		#region Methods

		#region Indexed List Handling

		public override Int32 IndexOf(IMember member)
		{
			// Sorted is null for an empty table, so that case returns -1 like an unknown member.
			if ((member == null) || (Sorted == null))
			{
				return (-1);
			}

			return (Sorted.IndexOf(member));
		}

		public virtual string NameOf(IMember member)
		{
			if (member == null)
			{
				return (string.Empty);
			}

			// Linear scan by reference to find the key the member is stored under; an unlisted
			// member gives an empty string.
			foreach (DictionaryEntry dictionaryEntry in Htable)
			{
				if (dictionaryEntry.Value == member)
				{
					return ((string)dictionaryEntry.Key);
				}
			}

			return (string.Empty);
		}

		public override void Add(IMember member)
		{
			_Insert(member, true);
		}

		public override void AddRef(IMember member)
		{
			_Insert(member, false);
		}

		public override void Insert(Int32 index, IMember member)
		{
			// The index is not used: placement comes only from the name and dependency sort done
			// by Sorted.
			_Insert(member, true);
		}

		public override void InsertRef(Int32 index, IMember member)
		{
			_Insert(member, false);
		}

		/// <summary>
		/// Shared by all four add methods; setOwner makes the list's Owner the member's owner (Add,
		/// Insert) or leaves its current owner (the Ref variants).
		/// </summary>
		private void _Insert(IMember member, Boolean setOwner)
		{
			if (member == null)
			{
				return;
			}

			var pb = member as CLParameterBase;
			if (pb == null)
			{
				throw (new ArgumentException("Element to add to list is not a Parameter object"));
			}

			// An unnamed parameter skips this duplicate check and gets a generated name below.
			if ((pb.Name != null) && Htable.ContainsKey(pb.Name))
			{
				throw new ArgumentException("Element is already a member of this list");
			}

			//
			//	Manage empty name by setting it to next unique three digit number string
			//

			string name = pb.Name;

			if ((name == null) || (name.Length == 0))
			{
				// find unique name string
				for (var nameint = 1; nameint <= 999; nameint++)
				{
					// Takes the first free name, e.g. with "001" and "002" taken the parameter
					// becomes "003".
					name = string.Format("{0:000}", nameint);
					if (!Htable.ContainsKey(name))
					{
						break;
					}
				}

				pb.Name = name;
			}

			//
			//	Add parameter to hash table
			//

			Htable[name] = pb;

			// Invalidates the cached order so the next Sorted read includes the new parameter.
			_Sorted.Clear();

			_ModifiedFlag = true;

			if (setOwner)
			{
				pb.Owner = Owner;
			}

			if (member != null)
			{
				// Remove and Clear detach these handlers again.
				pb.NodeNameChanged += _ParameterNameChanged;
				pb.ValueChanged += _ParameterValueChanged;
			}

			OnInserted(0, pb);
		}

		public override void Move(IMember member, int index)
		{
		}

		public override void Remove(IMember member)
		{
			if ((member is CLParameterBase) == false)
			{
				return;
			}

			if (Htable.ContainsValue(member) == false)
			{
				throw new ArgumentException("Element not found in this list");
			}

			member.NodeNameChanged -= _ParameterNameChanged;
			(member as CLParameterBase).ValueChanged -= _ParameterValueChanged;

			_ModifiedFlag = true;

			// Taken before the entry is removed, while the cached order still holds the member, so
			// OnRemoving and OnRemoved get its former position.
			var index = IndexOf(member);

			OnRemoving(index, member);

			foreach (DictionaryEntry dictionaryEntry in Htable)
			{
				if (dictionaryEntry.Value == member)
				{
					Htable.Remove(dictionaryEntry.Key);
					break;
				}
			}

			OnRemoved(index, member);

			_Sorted.Clear();

			// Clears the owner only when it is this list's Owner, so a member inserted by
			// reference under another owner keeps it.
			if (member.Owner == Owner)
			{
				member.Owner = null;
			}
		}

		public override void Clear()
		{
			_ModifiedFlag = true;

			// Runs before Htable is cleared, because once the table is empty Sorted returns null
			// and no member could be reached to detach.
			foreach (IMember member in this)
			{
				if (member != null)
				{
					if (member.Owner == Owner)
					{
						member.Owner = null;
					}

					var pb = member as CLParameterBase;
					if (pb != null)
					{
						pb.NodeNameChanged -= _ParameterNameChanged;
						pb.ValueChanged -= _ParameterValueChanged;
					}
				}
			}

			Htable.Clear();

			base.Clear();
			_Sorted.Clear();
			_Count = 0;
			OnClearComplete();
		}

		private void _ParameterNameChanged(object sender, EventArgs args)
		{
			if (sender is CLParameterBase)
			{
				var pb = sender as CLParameterBase;

				// The loop breaks right after changing Htable, since continuing to enumerate a
				// modified Hashtable would throw.
				foreach (DictionaryEntry de in Htable)
				{
					if (de.Value == sender)
					{
						if (!Equals(de.Key, pb.Name))
						{
							// Adding before removing means a new name already held by another
							// parameter makes Hashtable.Add throw while the old key is still
							// present.
							Htable.Add(pb.Name, pb);
							Htable.Remove(de.Key);
						}
						break;
					}
				}

				// Refresh is raised for every rename, even when the key was already right.
				var eventArgs = new CLExtendedCollectionChangeEventArgs(ECollectionChangeAction.Refresh, Owner, sender);

				OnCollectionChanged(eventArgs);
			}
		}

		public event ParameterValueChangedEventHandler ParameterValueChanged;

		private void _ParameterValueChanged(object sender, EventArgs args)
		{
			if (sender is CLParameterBase)
			{
				var pb = sender as CLParameterBase;

				OnParameterValueChanged(pb);
			}
		}

		protected virtual void OnParameterValueChanged(CLParameterBase param)
		{
			if (ParameterValueChanged != null)
			{
				ParameterValueChanged(Owner, param);
			}
		}

		public virtual string Contents(Enum name, string def = null)
		{
			return (Contents(name.ToString(), def));
		}

		public virtual string Contents(String name, string def = null)
		{
			// An empty name returns null rather than def; only a missing parameter returns def.
			if (string.IsNullOrEmpty(name))
			{
				return (null);
			}

			var pb = this[name];

			if (pb != null)
			{
				return (pb.S);
			}

			return (def);
		}

		public virtual ArrayList Sorted
		{
			get
			{
				// Null, not an empty list, when there are no parameters; IndexOf,
				// RecursiveParameters and the enumerator check for this.
				if (Htable.Count == 0)
				{
					return (null);
				}

				if (_Sorted.Count == 0)
				{
					_Sorted.AddRange(Htable.Values);
					SortByDependsOn(_Sorted);
				}

				return (_Sorted);
			}
		}

		public virtual double ContentsD(Int32 idx)
		{
			// The integer is used as a name, not a position: ContentsD(1) looks up "1" and does
			// not find a parameter auto-named "001".
			return (ContentsD(idx.ToString()));
		}

		public virtual double ContentsD(Enum idx)
		{
			return (ContentsD(idx.ToString()));
		}

		public virtual double ContentsD(String name)
		{
			CLParameterBase pb = null;

			if (string.IsNullOrEmpty(name))
			{
				return (0);
			}

			pb = this[name];

			if (pb != null)
			{
				return (pb.D);
			}

			return (0.0);
		}

		/// <summary>
		///	collect recursively all parameters
		/// </summary>
		/// <param name="parameters"></param>
		internal virtual void RecursiveParameters(ref ArrayList parameters)
		{
			if (Sorted != null)
			{
				parameters.AddRange(Sorted);
			}
		}

		public override bool CanCopy(CLMemberBase source)
		{
			var sourceList = source as CLParameterList;

			if (sourceList == null)
			{
				return (false);
			}

			if (this.Count != sourceList.Count)
			{
				return (false);
			}

			CLParameterBase sourceItem = null;

			foreach (CLParameterBase targetParameter in this)
			{
				if (targetParameter != null)
				{
					// Pairs items by the key each target is stored under; a name missing from the
					// source makes the copy impossible.
					sourceItem = sourceList[this.NameOf(targetParameter)];

					if ((sourceItem != null) || (targetParameter != null))
					{
						if ((sourceItem != null) && (targetParameter != null))
						{
							if (!targetParameter.CanCopy(sourceItem))
							{
								return (false);
							}
						}
						else
						{
							return (false);
						}
					}
				}
			}

			return (true);
		}

		public override void CopyFrom(CLMemberBase source)
		{
			var sourceList = source as CLParameterList;

			if (sourceList == null)
			{
				throw new Exception("Source list argument is not a Parameter List");
			}

			if (Count != sourceList.Count)
			{
				throw new Exception("Source list length differs from target list length");
			}

			CLParameterBase sourceItem = null;

			foreach (CLParameterBase targetItem in this)
			{
				if (targetItem != null)
				{
					// Unlike CanCopy, a target whose name is absent from the source is skipped
					// here rather than reported.
					sourceItem = sourceList[this.NameOf(targetItem)];

					if (sourceItem != null)
					{
						if ((targetItem != null) && (sourceItem != null))
						{
							targetItem.CopyFrom(sourceItem);
						}
						else
						{
							throw new Exception("Source list element can not be copied to target list");
						}
					}
				}
			}
		}

		#endregion Indexed List Handling

		#region Sorting

		private class ParameterSorter : IComparer
		{
			public Int32 Compare(Object x, Object y)
			{
				return (CompareParameter(x as CLParameterBase, y as CLParameterBase));
			}

			private Int32 CompareParameter(CLParameterBase pbx, CLParameterBase pby)
			{
				// Culture-invariant name order, e.g. "001" before "002" before "Offset".
				return (string.Compare(pbx.Name, pby.Name, StringComparison.InvariantCulture));
			}
		}

		/// <summary>
		/// Sort the parameter list by Name.
		/// 
		/// Afterwards correct locally the sort result with respect to dependencies.
		/// </summary>
		protected void SortByDependsOn(ArrayList parameterList)
		{
			parameterList.Sort(new ParameterSorter());

			for (Int32 i = 0; i < parameterList.Count; i++)
			{
				var fb = parameterList[i] as CLParameterBase;

				if ((fb.DependsOn != null) && (fb.DependsOn.Length > 0))
				{
					CLParameterBase pb = null;
					if (fb.Owner != null)
					{
						// The dependency is looked up in the owning element's ParameterList; if it
						// is not in parameterList, IndexOf gives -1 and nothing moves.
						pb = (fb.Owner as CLElementBase).ParameterList[fb.DependsOn];
					}

					if (pb != null)
					{
						var src = parameterList.IndexOf(pb);
						var dst = parameterList.IndexOf(fb);

						// Only items placed at or after their dependency are moved; items whose
						// dependency leads back to themselves stay where they are.
						if ((src >= dst) && !_ReachesByDependsOn(pb, fb))
						{
							// Example: A (DependsOn "C"), B, C sort to [A, B, C]; C is at 2 and A
							// at 0, so A is removed, leaving [B, C], and is reinserted at 2: [B,
							// C, A].
							parameterList.RemoveAt(dst); // Remove from dst pos: src is right from dst so one shift left ..

							var newPos = src; // .. and take over src ..
							// Steps past later items that depend on the same name, so fb lands
							// after pb and the siblings already placed behind it.
							while (newPos < parameterList.Count)
							{
								if ((parameterList[newPos] as CLParameterBase).DependsOn != fb.DependsOn)
								{
									break;
								}
								newPos++;
							}

							parameterList.Insert(newPos, fb); // ... introduce after pb and its other dependents ..

							// Index i now holds the item that shifted into fb's old place, so that
							// item is checked as well.
							--i; // ... and restart - check the actual item again
						}
					}
				}
			}
		}

		/// <summary>
		/// Follows DependsOn from 'from' through each parameter's owning element and reports
		/// whether it reaches 'to'; a missing dependency or owner, or a revisited item, ends the
		/// chain with false. Thus A depending on B and B on A stay in name order.
		/// </summary>
		private static Boolean _ReachesByDependsOn(CLParameterBase from, CLParameterBase to)
		{
			var visited = new ArrayList();
			var current = from;
			while ((current != null) && !visited.Contains(current))
			{
				if (current == to)
				{
					return (true);
				}
				visited.Add(current);
				if ((current.DependsOn == null) || (current.DependsOn.Length == 0))
				{
					return (false);
				}
				var owner = current.Owner as CLElementBase;
				if (owner == null)
				{
					return (false);
				}
				current = owner.ParameterList[current.DependsOn];
			}
			return (false);
		}

		#endregion Sorting

		#endregion Methods
	}
}
