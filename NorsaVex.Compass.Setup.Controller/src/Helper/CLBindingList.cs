/*
 * Holds objects for data-bound controls and tells them about changes. Add, Remove and the indexer
 * setter raise ListChanged with the matching change type and index, while Clear and any sort raise
 * a single Reset. ApplySort builds a CLPropertyComparer from a property and a direction, and
 * reorders the inner list with CLMergeSort. It keeps the comparer, which is what IsSorted,
 * SortProperty and SortDirection report. Null items are refused everywhere. Editing, adding new
 * items and removing through the binding interface are reported as not allowed, and searching and
 * indexes throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Configuration;  // for SettingsAttributeDictionary 
using System.ComponentModel;
using System.Reflection;

namespace NorsaVex.Compass.Setup.Controller.Helper
{
		public class CLBindingList : CollectionBase, IBindingList
		{
				#region Constructors
				public CLBindingList()
				{
				}


				public CLBindingList(IEnumerable items)
				{
						// Each item goes through Add, so a null item throws ArgumentNullException
						// partway through the sequence.
						if (items == null)
								throw new ArgumentNullException("items");
						foreach (object obj in items)
								Add(obj);
				}

				#endregion


				#region Member Variables

				/// <summary>
				/// Null means unsorted. Otherwise it holds the property and direction from the last
				/// ApplySort.
				/// </summary>
				private CLPropertyComparer _comparer;
				/// <summary>
				/// One shared instance serves every list; the -1 index is used because a Reset has
				/// no item position.
				/// </summary>
				protected static readonly ListChangedEventArgs ResetEventArgs =
						new ListChangedEventArgs(ListChangedType.Reset, -1);

				#endregion

				#region ListChanged Event

				public event ListChangedEventHandler ListChanged;


				public bool SupportsChangeNotification
				{
						get
						{
								return true;
						}
				}


				protected virtual void OnListChanged(ListChangedEventArgs e)
				{
						// SupportsChangeNotification is always true, so the only thing that
						// decides whether the event fires is whether anyone has subscribed.
						if (SupportsChangeNotification && ListChanged != null)
								ListChanged(this, e);
				}


				protected override void OnClearComplete()
				{
						OnListChanged(ResetEventArgs);
				}


				protected override void OnInsertComplete(int index, object value)
				{
						OnListChanged(new ListChangedEventArgs(
								ListChangedType.ItemAdded, index));
				}


				protected override void OnRemoveComplete(int index, object value)
				{
						OnListChanged(new ListChangedEventArgs(
								ListChangedType.ItemDeleted, index));
				}


				protected override void OnSetComplete(
						int index, object oldValue, object newValue)
				{
						// This compares references, so an equal but distinct object still raises
						// the event; a replacement is reported as ItemChanged.
						if (oldValue != newValue)
								OnListChanged(new ListChangedEventArgs(
										ListChangedType.ItemChanged, index));
				}

				#endregion

				#region IList clean-up

				public object this[int index]
				{
						get
						{
								return InnerList[index];
						}
						set
						{
								if (value == null)
										throw new ArgumentNullException("value");
								// The hooks wrap the store in the same order CollectionBase uses:
								// OnSet runs before the slot changes and can throw to stop it, and
								// OnSetComplete reports afterwards.
								object oldValue = InnerList[index];
								OnSet(index, oldValue, value);
								InnerList[index] = value;
								OnSetComplete(index, oldValue, value);
						}
				}

				// Call this in collection's OnSet method
				protected override void OnSet(int index, object oldValue, object newValue)
				{
						if (newValue == null)
								throw new ArgumentNullException("value");
						base.OnSet(index, oldValue, newValue);
				}


				public int Add(object value)
				{
						OnInsert(-1, value);
						// New items always go at the end, even when the list is sorted. IsSorted
						// then stays true while the new item sits out of order. OnInsert receives
						// -1 because the real index isn't known until the item is stored.
						int index = InnerList.Add(value);
						OnInsertComplete(index, value);
						return index;
				}


				// Call this in collection's OnInsert method
				protected override void OnInsert(int index, object value)
				{
						if (value == null)
								throw new ArgumentNullException("value");
						base.OnInsert(index, value);
				}


				public void Remove(object value)
				{
						if (value == null)
								throw new ArgumentNullException("value");
						// Only the first item equal to the value is removed. A value that isn't in
						// the list is ignored and raises no event.
						int index = InnerList.IndexOf(value);
						if (index >= 0)
						{
								OnRemove(index, value);
								InnerList.RemoveAt(index);
								OnRemoveComplete(index, value);
						}
				}

				#endregion

				#region IBindingList unsupported methods

				/// <summary>
				/// These only tell bound controls that the operations are unavailable; Remove above
				/// still works when called directly.
				/// </summary>
				bool IBindingList.AllowEdit
				{
						get
						{
								return false;
						}
				}


				bool IBindingList.AllowNew
				{
						get
						{
								return false;
						}
				}


				object IBindingList.AddNew()
				{
						throw new NotSupportedException();
				}


				bool IBindingList.AllowRemove
				{
						get
						{
								return false;
						}
				}


				bool IBindingList.SupportsSearching
				{
						get
						{
								return false;
						}
				}


				void IBindingList.AddIndex(PropertyDescriptor property)
				{
						throw new NotSupportedException();
				}


				void IBindingList.RemoveIndex(PropertyDescriptor property)
				{
						throw new NotSupportedException();
				}


				int IBindingList.Find(PropertyDescriptor property, object key)
				{
						throw new NotSupportedException();
				}

				#endregion

				#region IBindingList sorting methods

				private bool _supportsSorting = true;


				/// <summary>
				/// When sorting is switched off, the three sort properties and ApplySort throw.
				/// Switching it off does not drop a comparer that already exists.
				/// </summary>
				public bool SupportsSorting
				{
						get
						{
								return _supportsSorting;
						}
						set
						{
								if (value != _supportsSorting)
								{
										_supportsSorting = value;
								}
						}
				}


				public bool IsSorted
				{
						get
						{
								if (!SupportsSorting)
										throw new NotSupportedException();
								return (_comparer != null);
						}
				}


				public PropertyDescriptor SortProperty
				{
						get
						{
								if (!SupportsSorting)
										throw new NotSupportedException();
								if (_comparer != null)
										return _comparer.Property;
								else
										return null;
						}
				}


				public ListSortDirection SortDirection
				{
						get
						{
								if (!SupportsSorting)
										throw new NotSupportedException();
								if (_comparer != null)
										return _comparer.Direction;
								// An unsorted list reports Ascending.
								return ListSortDirection.Ascending;
						}
				}


				void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction)
				{
						if (!SupportsSorting)
								throw new NotSupportedException();
						_comparer = new CLPropertyComparer(property, direction);
						// Sorts the inner list in place without going through OnSet, so no
						// per-item events fire. The single Reset afterwards tells bound views to
						// reread everything.
						CLMergeSort.Sort(InnerList, _comparer);
						OnListChanged(ResetEventArgs);
				}


				void IBindingList.RemoveSort()
				{
						// Forgets the comparer but leaves the items in their sorted order. It
						// works even when SupportsSorting is false.
						_comparer = null;
						OnListChanged(ResetEventArgs);
				}

				public void Sort(PropertyDescriptor property, ListSortDirection direction)
				{
						((IBindingList)this).ApplySort(property, direction);
				}


				public void Sort(string propertyName, ListSortDirection direction)
				{
						if (Count != 0)
						{
								// The property is looked up on the first item's type, and an empty
								// list is left as it is. For an unknown name, TypeDescriptor
								// returns null, and that null is what gets passed on as the sort
								// property.
								Sort(TypeDescriptor.GetProperties(InnerList[0])[propertyName], direction);
						}
				}
				#endregion
		}

}
