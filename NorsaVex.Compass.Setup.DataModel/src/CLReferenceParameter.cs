/*
 * Keeps a parameter's link to another element of the tree and the display text derived from it.
 * Setting Reference goes through SetReference and ChangeReference. These unhook the old target,
 * hook the new one, recompute Val through FindReferenceName and raise the remove and add events.
 * While linked, rename events refresh Val. A ReleasingReferences event drops the link but keeps
 * the old name and marks the reference invalid. The target's later CreatingReferences event can
 * then restore the link through OwnerReferenceRecreated.
 */
using System;
using NorsaVex.Compass.Setup.DataModel.Validation;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
	[CLXmlNodeName("ReferenceParameter")]
	public abstract class CLReferenceParameter : CLParameterBase, IValues, IRefer
	{
		#region override assembly implementation
		public override string GetXmlName()
		{
			return "ReferenceParameter";
		}
		#endregion

		#region EReferenceType
		protected EReferenceType _ReferenceType;
		public virtual EReferenceType ReferenceType
		{
			get
			{
				return _ReferenceType;
			}
			set
			{
				_ReferenceType = value;
			}
		}
		#endregion

		#region CLElementBase
		protected CLElementBase _OldOwnerOwner;
		protected CLElementBase _Reference;
		public virtual CLElementBase Reference
		{
			get
			{
				return _Reference;
			}
			set
			{
				SetReference( value );
			}
		}
		/// <summary>
		/// Only a change of target goes through ChangeReference. Setting null when the reference is
		/// already null just clears the error and empties Val, and raises no events.
		/// </summary>
		protected virtual void SetReference( CLElementBase value )
		{
			ShowParameterInfo( "SetReference: old Ref '{1}', new Ref '{2}'", ToString(), _Reference != null ? _Reference.NodeName : "<null>", value != null ? value.NodeName : "<null>" );

			if (!ReferenceEquals( _Reference, value))
			{
				ChangeReference( value );
			}
			else if (value == null)
			{
				ErrorCode = EParameterErrors.NONE;
				_Val = String.Empty;
			}
		}

		#endregion

		#region helper for subclasses
		protected CLElementBase FindTargetByPath( string path )
		{
			if (Owner != null && Owner.Plant != null && path != null && path.Length > 0)
			{
				// The path is parsed relative to Owner and followed from there. A result that is
				// not a CLElementBase yields null.
				return ((CLElementBase)Owner).Navigate( CLNavigationPath.Parse( Owner, path ) ) as CLElementBase;
			}

			return null;
		}

		protected CLElementBase FindTargetByNodeKey( string key )
		{
			if (Root != null && key != null && key.Length > 0)
			{
				return Root.FindNodeByKey( key );
			}

			return null;
		}

		#endregion

		#region events

		public event EventHandler ReferenceRemoving;
		public event EventHandler ReferenceRemoved;
		public event EventHandler ReferenceAdded;

		#endregion

		#region change reference
		protected virtual void ChangeReference( CLElementBase value )
		{
			// The error is reset first so that a successful change clears an earlier
			// invalid-reference state. The check at the end may set it again.
			ErrorCode = EParameterErrors.NONE;

			if (_Reference != null)
			{
				// Hooks are removed before ReferenceRemoving fires, so handlers no longer receive
				// rename or release events from the old target.
				DisconnectReference( _Reference );

				if (ReferenceRemoving != null)
				{
					ReferenceRemoving( this, EventArgs.Empty );
				}
				_Reference = null;
				_Val = null;

				if (ReferenceRemoved != null)
				{
					ReferenceRemoved( this, EventArgs.Empty );
				}
			}
			ShowParameterInfo( "ChangeReference: old Ref '{1}', new Ref '{2}'", ToString(), _Reference != null ? _Reference.NodeName : "<null>", value != null ? value.NodeName : "<null>" );
			_Reference = value;
			_Val = FindReferenceName( _Reference );

			if (_Reference != null)
			{
				ConnectReference( _Reference );

				if (ReferenceAdded != null)
				{
					ReferenceAdded( this, EventArgs.Empty );
				}
			}

			// A non-empty name with no target means FindReferenceName produced text for a null
			// element, and that case is flagged as an invalid reference.
			if (_Val != null && _Val.Length > 0 && _Reference == null)
			{
				ErrorCode = EParameterErrors.ERROR_InvalidRef;
			}

			OnReferenceChanged();
			OnValueChanged();
		}

		#endregion

		#region hook operations
		/// <summary>
		/// Rename handlers go on the element and on up to two levels of owners, so a rename at any
		/// of them recomputes Val. DisconnectReference removes the same set in reverse order;
		/// unsubscribing with a new delegate works because delegates compare by target and method.
		/// </summary>
		protected virtual void ConnectReference(CLElementBase elem)
		{
			elem.ReleasingReferences += new EventHandler(OnReferenceQuits);
			elem.NodeNameChanged += new EventHandler(OnReferenceRenames);
			if (elem.Owner != null)
			{
				(elem.Owner as CLElementBase).NodeNameChanged += new EventHandler( OnReferenceRenames );
			}
			if (elem.Owner != null && elem.Owner.Owner != null)
			{
				(elem.Owner.Owner as CLElementBase).NodeNameChanged += new EventHandler(OnReferenceRenames);
			}
		}
		protected virtual void DisconnectReference(CLElementBase elem)
		{
			if (elem.Owner != null && elem.Owner.Owner != null)
			{
				(elem.Owner.Owner as CLElementBase).NodeNameChanged -= new EventHandler( OnReferenceRenames );
			}
			if (elem.Owner != null)
			{
				(elem.Owner as CLElementBase).NodeNameChanged -= new EventHandler( OnReferenceRenames );
			}
			elem.NodeNameChanged -= new EventHandler(OnReferenceRenames);
			elem.ReleasingReferences -= new EventHandler(OnReferenceQuits);
		}
		#endregion

		#region events for Ref
		protected virtual void OnReferenceChanged()
		{
		}

		protected virtual void OnReferenceRenames(object sender, EventArgs args)
		{
			string val = FindReferenceName( _Reference );
			if (val != _Val)
			{
				_Val = val;
			}
		}

		protected virtual void OnReferenceQuits(object sender, EventArgs args)
		{
			if (_Reference != null)
			{
				// The owner is remembered so that OwnerReferenceRecreated only reconnects an
				// element that returns under that same owner.
				_OldOwnerOwner = _Reference.Owner as CLElementBase;
				_Reference.CreatingReferences += new EventHandler( OnReferenceReturns );
				string val = FindReferenceName( _Reference );
				// SetReference(null) resets Val to empty and the error to none. The saved name and
				// the invalid-reference error are therefore written afterwards, which keeps the
				// name visible while the link is broken.
				SetReference( null );
				_Val = val;
				ErrorCode = EParameterErrors.ERROR_InvalidRef;
			}
		}
		protected virtual void OnReferenceReturns( object sender, EventArgs args )
		{
			OwnerReferenceRecreated( sender as CLElementBase );
		}
		#endregion

		#region test naming
		protected virtual string FindReferenceName(CLElementBase element)
		{
			if (element != null)
			{
				return element.FullName;
			}
			return String.Empty;
		}
		#endregion

		#region IValues
		public override string Val
		{
			get
			{
				return _Val;
			}
			set
			{
        _Val = value;
			}
		}

		#endregion

		#region internal load and save

		public override void ReadCheckedValue(XTCheckedValue xmlElement)
		{
			if (xmlElement == null)
			{
				return;
			}
			base.ReadCheckedValue(xmlElement);
			if (xmlElement.Reference != null)
			{
				// The XML type is converted by its name, so every name it can carry must exist in
				// EReferenceType, or Enum.Parse throws.
				_ReferenceType = (EReferenceType)Enum.Parse(typeof(EReferenceType), xmlElement.Reference.Type.ToString());
			}

		}

		#endregion

		#region list references
		public override XLMessage[] ListReferrer(CLElementBase target)
		{
			string message = null;

			if (Reference != null && ReferenceEquals(Reference, target))
			{
				message = "Selected Element is used here. Please remove Element.";
			}

			if (message != null && message.Length > 0)
			{
				return new XLMessage[] { new XLMessage(XTMessageType.Warning, message) };
			}

			return null;
		}
		#endregion

		#region drop references
		public override bool DropReference(CLElementBase Target)
		{
			return false;
		}
		#endregion

		#region Navigate

		/// <summary>
		/// Navigate returns the parameter, but to react on <code>null</code> this
		/// inconsistend IMember is requested
		/// </summary>
		public override IMember Navigate(CLNavigationPath path)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			// An empty path selects this parameter itself. A non-empty path continues from the
			// referenced element. A missing reference, or any exception during that navigation,
			// gives null.
			IMember selected = this;

			try
			{
				if (path.Count > 0)
				{
					if (Reference != null)
					{
						selected = Reference.Navigate(path);
					}
					else
					{
						selected = null;
					}
				}
			}
			catch
			{
				selected = null;
			}

			return selected;
		}
		#endregion

		public virtual bool OwnerReferenceRecreated(CLElementBase elem)
		{
			if (elem != null)
			{
				// Example: the target was released while under owner A. A returning element whose
				// Owner is A unsubscribes and reconnects if no other reference was set meanwhile.
				// An element under another owner is ignored and stays subscribed.
				if (_OldOwnerOwner != null && ReferenceEquals(elem.Owner, _OldOwnerOwner))
				{
					elem.CreatingReferences -= new EventHandler( OnReferenceReturns );
					_OldOwnerOwner = null;

					if (Reference == null)
					{
						SetReference( elem );
					}
				}
				else if (_OldOwnerOwner == null)
				{
					elem.CreatingReferences -= new EventHandler( OnReferenceReturns );
				}
			}

			return true;
		}
	}
}
