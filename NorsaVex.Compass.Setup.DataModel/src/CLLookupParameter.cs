using System;
using System.IO;

using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.LookupLists;


namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// CLLookupParameter represents the LookupParameter node type.
	/// The Lookup Parameter provides a list of pre-defined values.
	/// </summary>
	[CLXmlNodeName("LookupParameter")]
	public class CLLookupParameter: CLParameterBase, IValues
	{
		#region CLLookupParameter Initialization

		// Internal private data members.
		// Important : wording of data members has to match NEW configuration names.
		protected string _LookupName;
		protected XLLookupList _LookupList;
		protected XLLookupItem _LookupItem;

		public CLLookupParameter() : 
			base() 
		{ 
			Initialize(); 
		}

		public CLLookupParameter(string name) : 
			base(name) 
		{ 
			Initialize(); 
		}

		public CLLookupParameter(Enum name) : 
			base(name) 
		{ 
			Initialize(); 
		}

		private void Initialize()
		{
		}

		public override string GetXmlName()
		{
			return "LookupParameter";
		}

		#endregion

		///<summary>
		/// Value is stored into the string with the specified maximum length.
		/// String longer that MaxLength are truncated.
		/// </summary>
		public override string Val
		{
			get
			{
				if ((_LookupItem != null) && (_LookupItem.IsFreeEntryItem))
				{
					if (_Val != string.Empty)
						return _Val;
				}
				return _Val;
			}
			set
			{
				// MaxD sets the maximum length; zero or a negative value disables truncation.
				// Example: MaxD 8 turns "Temperature" into "Temperat".
				int maxLength = (int)this.MaxD;
				string stripped = value;
				if ((maxLength > 0) && (value != null) && (value.Length > maxLength))
				{
					stripped = value.Substring(0, maxLength);
				}

				// The change is measured against the truncated text, so assigning a longer string
				// that truncates to the current value raises no change event.
				bool changed = (_Val != stripped);
				string oldValue = _Val;
				_Val = stripped;

				// An empty value is flagged here, but the lookup below can clear the flag again
				// when the list has a free entry item.
				if ((stripped == null) || (stripped.Length == 0))
				{
					_ErrorCode = EParameterErrors.cNoValue;
				}

				if (_LookupList != null)
				{
					// item corresponding to the this._Val=stripped
					XLLookupItem item = _LookupList.GetItem(_Val, XLLookupListEntries.UserInterfacePattern);
					// Only the displayed text is matched here; item IDs are not tried, unlike in
					// the LookupList setter.
					if (item == null)
					{
						// With a free entry item, any text not in the list is accepted and the
						// parameter points at that item while _Val keeps the typed text.
						if (HasFreeEntryItem)
						{
							ShowParameterInfo("Setting FreeEntry Item from '{2}' to '{3}', LookupList '{1}'", ToString(), _LookupName, oldValue, stripped);
							if ((_LookupItem == null) || (!_LookupItem.IsFreeEntryItem))
							{
								// The free entry item is fetched only when it is not already
								// selected, so repeated free entries keep the same item.
								_LookupItem = _LookupList.GetItem(null, XLLookupListEntries.FreeEntryItemPattern);
							}
							_ErrorCode = 0;
						}
						else
						{
							ShowParameterInfo("Setting unknown Val from '{2}' to '{3}', LookupList '{1}'", ToString(), _LookupName, oldValue, stripped);
							_LookupItem = null;
							_ErrorCode = EParameterErrors.cNoValue;
						}
					}
					else
					{
						// Reselecting the current item leaves _ErrorCode untouched, so an error
						// set earlier in this setter, such as cNoValue for an empty value, stays.
						if (item != _LookupItem)
						{
							ShowParameterInfo("Setting Item from '{2}' to '{3}', new ItemID '{4}', LookupList '{1}'", ToString(), _LookupName, oldValue, stripped, item.ItemID);
							_LookupItem = item;
							_ErrorCode = 0;
						}
					}
				}
				else
				{
					// no parameterisation in GUI, don't know item...
					_ErrorCode = 0;
					ShowParameterInfo("Setting Val from '{2}' to '{3}', no LookupList assigned", ToString(), _LookupName, _Val, stripped);
				}

				if (changed)
				{
					OnValueChanged();
				}
			}
		}

		///<summary>
		/// Property Lookup Name returns the name of lookup list.
		///</summary>
		public virtual string LookupName
		{
			get
			{
				return _LookupName;
			}
			set
			{
				if (_LookupName == value)
				{
					return;
				}

				ShowParameterInfo("Setting LookupName from '{2}' to '{3}', current Val '{1}'", ToString(), Val, _LookupName, value);
				// Null is stored as an empty string, and an empty name keeps the current list
				// instead of clearing it.
				_LookupName = (value != null) ? value : string.Empty;
				if ((_LookupName != null) && (_LookupName.Length > 0))
				{
					// Assigning through the LookupList property re-resolves the current value
					// against the new list.
					LookupList = CLLookupListProvider.GetLookupList(_LookupName);
					if (LookupList == null)
					{
						// A name that does not resolve throws, but _LookupName has already been
						// changed by then.
						throw new FileNotFoundException(string.Format("Lookup List with name '{0}'" +
							" not found.", _LookupName));
					}					
				}

				OnValueChanged();
			}
		}

		///<summary>
		/// Returns the selected lookup list.
		///</summary>
		public virtual XLLookupList LookupList
		{
			get
			{
				return _LookupList;
			}
			set
			{
				if (_LookupList == value)
				{
					return;
				}
				

				ShowParameterInfo("Setting LookupList from '{2}' to '{3}', current Val '{1}'", ToString(), Val, (_LookupList != null) ? _LookupList.ListID : "<null>", (value != null) ? value.ListID : "<null>");
				_LookupList = value;
				if (_LookupList != null)
				{
					// The current value is matched first as displayed text, then as an item ID, so
					// both values loaded from the screen and values loaded from a setup file
					// resolve.
					XLLookupItem retItem = _LookupList.GetItem(_Val, XLLookupListEntries.UserInterfacePattern);
					if (retItem == null)
					{
						retItem = _LookupList.GetItem(_Val, XLLookupListEntries.ItemIdPattern);
					}
					if (retItem == null)
					{
						// With no match the list default replaces the value; if there is no
						// default, _LookupItem becomes null and _Val is kept but flagged.
						retItem = _LookupList.GetItem(null, XLLookupListEntries.DefaultItemPattern);
						_LookupItem = retItem;
						if (retItem == null)
						{
							_ErrorCode = EParameterErrors.cNoValue;
							ShowParameterInfo("Setting LookupItem found no default, current Val '{1}', Result: {3}", ToString(), Val, null, ErrorCode);
						}
						else
						{
							_ErrorCode = 0;
							ShowParameterInfo("Setting LookupItem to default value '{2}', current Val '{1}', Result: {3}", ToString(), Val, (retItem != null) ? retItem.ItemID : "<null>", ErrorCode);
							_Val = retItem.UserInterface;
						}
					}
					else
					{
						_LookupItem = retItem;
						if ((_OPCVal != null) && (_OPCVal.Length > 0))
						{
							// Reassigns the pending device value so it is mapped against the newly
							// selected list.
							OPCVal = _OPCVal;
						}

						this._ErrorCode = EParameterErrors.cNoError;
					}
				}
			}
		}

		///<summary>
		/// Returns Lookup array from LookupList.
		///</summary>
		public virtual string[] Lookup
		{
			get
			{
				System.Collections.ArrayList items = new System.Collections.ArrayList();
				if (_LookupList != null)
				{
					foreach (XLLookupItem item in _LookupList.LookupItems)
					{
						items.Add(item.UserInterface);
					}
				}
				string[] ret = new string[items.Count];
				items.CopyTo(ret);
				return ret;
			}
		}

		public bool ValidValue(string str)
		{
			return (CheckValue(str) == EParameterErrors.cNoError);
		}

		///<summary>
		/// Returns the Lookup Item from selected LookupList by its ItemID.
		///</summary>
		public virtual XLLookupItem LookupItem
		{
			get
			{
				return _LookupItem;
			}
			set
			{
				ShowParameterInfo("Setting LookupItem from '{2}' to '{3}', LookupList '{4}', current Val '{1}'", ToString(), Val, (LookupItem != null) ? LookupItem.UserInterface : "<null>", (value != null) ? value.UserInterface : "<null>", _LookupName);
				if (_LookupItem != value)
				{
					// Two different item objects with the same ItemID are still treated as a
					// change and only logged.
					if ((_LookupItem != null) && (value != null) && (_LookupItem.ItemID == value.ItemID))
					{
						ShowParameterInfo("Nonequal LookupItem '{1}' with same ItemID '{2}' as '{3}', LookupList '{4}'", ToString(), _LookupItem.ToString(), _LookupItem.ItemID, value.ItemID, _LookupName);
					}
					_LookupItem = value;
					if (value == null)
					{
						_ErrorCode = EParameterErrors.cNoValue;
					}
					else
					{
						_ErrorCode = 0;
						_Val = _LookupItem.UserInterface;
					}
					OnValueChanged();
				}
			}
		}
		///<summary>
		/// Returns the identifier of the selected item
		///</summary>
		public virtual string LookupId
		{
			get
			{
				if (_LookupItem != null)
				{
					return _LookupItem.ItemID;
				}
				else
				{
					return string.Empty;
				}
			}
			set
			{
				ShowParameterInfo("Setting LookupId from '{2}' to '{3}', LookupList '{4}', current Val '{1}'", ToString(), Val, LookupId, value, _LookupName);
				if (_LookupList != null)
				{
					// With a list the ID must exist in it; an unknown ID selects null and sets
					// cNoValue.
					LookupItem = _LookupList.GetItem(value);
				}
				else
				{
					// Without a list the ID itself becomes the displayed value, and the LookupItem
					// setter then flags it as missing.
					_Val = value;
					LookupItem = null;
				}
			}
		}


		public override string GetOPCValue()
		{
			string opcVal = _Val;
			// The free entry item has no device code of its own, so the typed text is sent.
			if ((_LookupItem != null) && (!_LookupItem.IsFreeEntryItem))
			{
				opcVal = _LookupItem.OPCValue;
			}

			// Sensor model and sensor type are built by the owning channel from the selected item
			// rather than from the list code.
			if (String.Compare("SensorModel",Name) == 0 && _Owner as CLChannel != null)
			{

				return ((_Owner as CLChannel).ComposeSensorModel(_LookupItem));
			}
			if (String.Compare("SensorType", Name) == 0 && _Owner as CLChannel != null)
			{
				return ((_Owner as CLChannel).PrepareSensorType(_LookupItem));
			}

			return opcVal;
		}

		/// <summary>
		/// Sets the value received from the device and maps it to the user interface value of the lookup list.
		/// </summary>
		/// <param name="opcUrl"></param>
		/// <param name="opcValue"></param>
		public override void SetOPCValue(string opcUrl, string opcValue)
		{
			ShowParameterInfo("Setting OPCValue to '{2}', LookupList '{3}', current Val '{1}', Tag {4}", ToString(), Val, opcValue, _LookupName, opcUrl);
			// An empty device value is ignored and keeps the current device value.
			if ((opcValue == null) || (opcValue.Length == 0))
			{
				return;
			}
			if (String.Compare("SensorModel", Name) == 0 && _Owner as CLChannel != null)
			{

				(_Owner as CLChannel).DecomposeSensorModel(ref opcValue);
			}

			if (String.Compare("SensorType", Name) == 0 && _Owner as CLChannel != null)
			{
				// A displacement sensor reported by the device must not overwrite a device value
				// that is already set for the same tag.
				if (
					(!string.IsNullOrEmpty(opcUrl))
					&&
					(!string.IsNullOrEmpty(OPCVal))
					&&
					(opcValue == "Displ. sensor")
					)
				{
					ShowParameterInfo("OPCValue ignored because already set to Hydro sensor", new object[0]);
					return;
				}
			}

			if (_LookupList == null)
			{
				_OPCVal = opcValue;
				return;
			}
			// The base item is used for mapping so that entries which are not selectable items
			// still translate to display text.
			XLBaseItem item = _LookupList.GetBaseItem(opcValue, XLLookupListEntries.OPCValuePattern);
			XLLookupItem newItem = _LookupList.GetItem(opcValue, XLLookupListEntries.OPCValuePattern);
			if (item == null)
			{
				// A device code that is not in the list is kept unmapped.
				OPCVal=opcValue;
				return;
			}

			if ((newItem != null) && (newItem.IsFreeEntryItem))
			{
				// A device code that maps to the free entry item keeps the current typed text.
				OPCVal = Val;
				return;
			}
			OPCVal = item.UserInterface;
		}


		public override void TransferOPCValue(bool accept)
		{
			if (String.Compare("SensorModel", Name) == 0 && _Owner as CLChannel != null)
			{
				(_Owner as CLChannel).TransferSensorModel(accept);
			}

			base.TransferOPCValue(accept);
		}

		///<summary>
		/// Reads the corresponding value stored in a database.
		///</summary>
		public override string GetDBValue()
		{
			if ((_LookupItem != null) && (!_LookupItem.IsFreeEntryItem))
			{
				return _LookupItem.DatabaseValue;
			}
			return _Val;
		}

		/// <summary>
		/// Sets the corresponding value stored in the database.
		/// Generally it is converted for the user usage.
		/// </summary>
		/// <param name="dbValue"></param>
		public override void SetDBValue(string dbValue)
		{
			ShowParameterInfo("Setting DBValue from '{2}' to '{3}', LookupList '{4}', current Val '{1}'",
				ToString(), Val, GetDBValue(), dbValue, _LookupName);

			if ((String.Compare("SensorModel", Name) == 0) && (_Owner as CLChannel != null))
			{
				(_Owner as CLChannel).CorrectSensorModelString(ref dbValue);
			}

			if ((String.Compare("SensorType", Name) == 0) && (_Owner as CLChannel != null))
			{
				CLChannel.CorrectSensorTypeString(_Owner as CLChannel, ref dbValue);
			}

			// The database may hold the micro sign, while the list uses plain "u". Example:
			// "µA/eu" becomes "uA/eu".
			if ((String.Compare("SensitivityUnit", Name) == 0) && (dbValue == "µA/eu"))
			{
				dbValue = "uA/eu";
			}

			if (_LookupList == null)
			{
				_Val = dbValue;
				return;
			}

			XLBaseItem item = _LookupList.GetBaseItem(dbValue, XLLookupListEntries.DatabasePattern);
			if (item == null)
			{
				// Unknown database text is taken only when the list allows free entry; otherwise
				// the current value is kept.
				if (HasFreeEntryItem)
				{
					Val = dbValue;
				}
				return;
			}

			Val = item.UserInterface;
		}

		public override string GetGenValue()
		{
			if ((_LookupItem != null) && (!_LookupItem.IsFreeEntryItem))
			{
				return _LookupItem.ItemID;
			}
			return _Val;
		}

		public override void SetGenValue(string value)
		{
			// Setup files store item IDs for list values and plain text for free entries, so an
			// unknown ID is treated like a database value. Without a list the value is stored as is.
			if ((_LookupList != null) && (_LookupList.GetItem(value) != null))
			{
				LookupId = value;
			}
			else
			{
				SetDBValue(value);
			}
		}

		///<summary>
		/// Returns true for Lookup with FreeEntryItem
		///</summary>
		public virtual bool HasFreeEntryItem
		{
			get
			{
				if (_LookupList == null)
				{
					return false;
				}
				return (_LookupList.GetItem(null, XLLookupListEntries.FreeEntryItemPattern) != null);
			}
		}

		/// <summary>
		/// Parses the XML.
		/// Used when COMPASS loads setups.  
		/// </summary>
		/// <param name="xmlElement">The XML element with the basic parameter info</param>
		public override void ReadCheckedValue(XTCheckedValue xmlElement)
		{
			if (xmlElement == null)
			{
				return;
			}

			if (xmlElement.LookupName != null)
			{
				LookupName = xmlElement.LookupName.Value;
			}
			LookupId = xmlElement.Value.Value;
			// A free text saved in place of an ID is not found by LookupId, so it is restored here
			// as a free entry.
			if (HasFreeEntryItem && (_LookupItem == null))
			{
				_Val = xmlElement.Value.Value;
				_ErrorCode = 0;
				_LookupItem = _LookupList.GetItem(null, XLLookupListEntries.FreeEntryItemPattern);
			}

			ReadCheckedValueFlags(xmlElement);
		}

		///<summary>
		/// Save actual element value.
		///</summary>
		/// <param name="myvalue">The XML element with the basic parameter info</param>
		public override void SaveCheckedValue(CLXmlElement myvalue)
		{
			if (LookupName != null && this.LookupName.Length > 0)
			{
				myvalue.AppendChild("LookupName").AppendAttribute("Value", LookupName);
			}
			// Free entries are saved as their text, everything else as the item ID; GetGenValue
			// follows the same rule.
			if ((_LookupItem != null) && (_LookupItem.IsFreeEntryItem) && (_Val != string.Empty))
			{
				myvalue.AppendChild("Value").AppendAttribute("Value", _Val);
			}
			else
			{
				myvalue.AppendChild("Value").AppendAttribute("Value", LookupId);
			}
			SaveCheckedValueFlags(myvalue);
		}

		///<summary>
		/// Copy member content from source to this instance.
		///</summary>
		public override void CopyFrom(CLMemberBase source)
		{
			if (DontCopy)
			{
				return;
			}
			if (GetType() != source.GetType())
			{
				throw new ArgumentException("Source element data type differs from target element");
			}
			if (DontCopy)
			{
				return;
			}

			CLLookupParameter lookp = source as CLLookupParameter;
			// The lookup list must be switched first, so the copied value resolves against the
			// source's list.
			if (this.LookupName != lookp.LookupName)
			{
				this.LookupName = lookp.LookupName;
			}
			base.CopyFrom(source);
		}

		public override bool B
		{
			set
			{
				// The boolean is matched through the list's logical value text; no match clears
				// the value and logs a debug message.
				LookupItem = CLLookupListProvider.GetItem(LookupName, value.ToString(), XLLookupListEntries.LogicalValuePattern);
				if (LookupItem == null)
				{
					Val = null;
				}
				if (LookupItem == null)
				{
					ErrorHandler.GetInstance().Debug(new BaseException("No LogicalValue found for parameter " + Name));
				}
			}
			get
			{
				if (_LookupItem == null)
				{
					return base.B;
				}
				if (_LookupItem.LogicalValueSpecified)
				{
					return _LookupItem.LogicalValue;
				}
				return base.B;
			}
		}


		///<summary>
		/// Numeric access, conversion to double value.
		///</summary>
		public override double D
		{
			set
			{
			}
			get
			{
				if (_LookupItem == null)
				{
					return 0.0;
				}
				double d = 0.0;
				// Only numeric item IDs give a number; otherwise, or with no item, the result is
				// 0.
				double.TryParse(_LookupItem.ItemID, out d);
				return d;
			}
		}

		///<summary>
		/// Now the accepted values are only defined in the lookup list.
		///</summary>
		///<param name="str">The string to be checked</param>
		///<returns>New error code according to validity of str</returns>
		protected override EParameterErrors CheckValue(string str)
		{
			return 0;
		}
	}
}
