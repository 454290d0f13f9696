using System;
using System.Reflection;

using NorsaVex.Compass;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// This attribute decorates field and properties to get the parameter name of the physical database attribute
	/// that is accessed through this field/property.
	/// e.g. A Channel.Name field may be decorated with attribute (CLParameterNameAttribute)"Name".
	/// </summary>
	[AttributeUsageAttribute(AttributeTargets.Property | AttributeTargets.Field)]
	public class CLParameterNameAttribute : Attribute
	{
		// Constructor
		public CLParameterNameAttribute(string paramName)
		{
			// The name must match a parameter name in the element's ParameterList, since
			// SetParameterOf looks the parameter up by it.
			_ParameterName = paramName;
		}

		// Public Properties
		public bool IndexOffset
		{
			get { return _IndexOffset; }
			set { _IndexOffset = value; }
		}
		public string ParameterName
		{
			get { return _ParameterName; }
		}

		// Public methods
		/// <summary>
		/// Gets the CLParameterNameAttribute of the specified type (field or property owner) and member name
		/// </summary>
		/// <param name="ownerType">The type of the field or property owner
		/// (object.GetType() or typeof(object.FieldOrPropertyOwner)</param>
		/// <param name="memberName">E.g. the name of the field or property that is marked by the attribute</param>
		/// <returns></returns>
		public static CLParameterNameAttribute GetAttribute(Type ownerType, string memberName)
		{
			CLParameterNameAttribute attr = null;
			// Only instance members, public or not, are searched. A field is looked up first, and
			// a property is tried only if no field has that name.
			FieldInfo field =
				ownerType.GetField(memberName, BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
			if (field != null)
			{
				attr = Attribute.GetCustomAttribute((MemberInfo)field, typeof(CLParameterNameAttribute))
					as CLParameterNameAttribute;
			}
			else
			{
				PropertyInfo property =
					ownerType.GetProperty (memberName, BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
				if (property != null)
				{
					attr = Attribute.GetCustomAttribute((MemberInfo)property, typeof (CLParameterNameAttribute))
						as CLParameterNameAttribute;
				}
			}

			return attr;
		}


		/// <summary>
		/// Determines whether the specified member uses index offset (e.g. for indices starting at 1)
		/// </summary>
		/// <param name="owner">The field or property owner</param>
		/// <param name="memberName">E.g. the name of the field or property that is marked by the attribute</param>
		/// <returns></returns>
		public static bool HasIndexOffset(object owner, string memberName)
		{
			return HasIndexOffset(owner.GetType(), memberName);
		}

		/// <summary>
		/// Determines whether the specified member uses index offset (e.g. for indices starting at 1)
		/// </summary>
		/// <param name="ownerType">The type of the field or property owner
		/// (object.GetType() or typeof(object.FieldOrPropertyOwner)</param>
		/// <param name="memberName">E.g. the name of the field or property that is marked by the attribute</param>
		/// <returns></returns>
		public static bool HasIndexOffset(Type ownerType, string memberName)
		{
			CLParameterNameAttribute attr = GetAttribute (ownerType, memberName);

			// A member without the attribute never uses an offset.
			return (attr != null) ? attr.IndexOffset : false;
		}


		/// <summary>
		/// Returns the parameter name of the specified member beging marked with the CLParameterNameAttribute
		/// </summary>
		/// <param name="owner">The field or property owner</param>
		/// <param name="memberName">E.g. the name of the field or property that is marked by the attribute</param>
		/// <returns></returns>
		public static string ParameterOf(object owner, string memberName)
		{
			return ParameterOf(owner.GetType(), memberName);
		}

		/// <summary>
		/// Returns the parameter name of the specified member beging marked with the CLParameterNameAttribute
		/// </summary>
		/// <param name="ownerType">The type of the field or property owner
		/// (object.GetType() or typeof(object.FieldOrPropertyOwner)</param>
		/// <param name="memberName">E.g. the name of the field or property that is marked by the attribute</param>
		/// <returns></returns>
		public static string ParameterOf(Type ownerType, string memberName)
		{
			CLParameterNameAttribute attr = GetAttribute (ownerType, memberName);
			if (attr != null) return attr.ParameterName;

			return null;
		}


		/// <summary>
		/// Gets the name of the member that is marked with the attribute holding the specified parameter
		/// </summary>
		/// <param name="owner">The field or property owner</param>
		/// <param name="parameter">The CLParameterBase parameter to be searched</param>
		/// <returns></returns>
		public static string PropertyOf(object owner, CLParameterBase parameter)
		{
			return PropertyOf(owner.GetType(), parameter);
		}

		/// <summary>
		/// Gets the name of the member that is marked with the attribute holding the specified parameter
		/// </summary>
		/// <param name="ownerType">The type of the field or property owner
		/// (object.GetType() or typeof(object.FieldOrPropertyOwner)</param>
		/// <param name="parameter">The CLParameterBase parameter to be searched</param>
		/// <returns></returns>
		public static string PropertyOf(Type ownerType, CLParameterBase parameter)
		{
			// Only parameter names listed in ParameterHasNameAttribute map back to a member. Any
			// other name returns null, even if some member carries a matching attribute.
			if (!ParameterHasNameAttribute (parameter.Name))
				return null;

			CLParameterNameAttribute attr = null;

			// search the fields:
			System.Reflection.FieldInfo[] fields = ownerType.GetFields(BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
			// Fields are searched before properties and the first match wins, so if two members
			// carry the same parameter name, the field is chosen.
			foreach (System.Reflection.FieldInfo field in fields)
			{
				attr = Attribute.GetCustomAttribute((MemberInfo)field, typeof (CLParameterNameAttribute)) as CLParameterNameAttribute;
				if (attr != null && attr.ParameterName == parameter.Name) return field.Name;
			}

			// search the properties:
			System.Reflection.PropertyInfo[] properties = ownerType.GetProperties(BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
			foreach (System.Reflection.PropertyInfo property in properties)
			{
				attr = Attribute.GetCustomAttribute((MemberInfo)property, typeof (CLParameterNameAttribute)) as CLParameterNameAttribute;
				if (attr != null && attr.ParameterName == parameter.Name) return property.Name;
			}

			return null;
		}


		/// <summary>
		/// Writes the value of the specified member to the parameter named by its attribute
		/// </summary>
		/// <param name="owner">The field or property owner</param>
		/// <param name="memberName">E.g. the name of the field or property that is marked by the attribute</param>
		/// <returns></returns>
		public static bool SetParameterOf(object owner, string memberName)
		{
			if (string.IsNullOrEmpty(memberName))
				return false;

			// Only CLElementBase owners have a ParameterList to write to; any other owner returns
			// false.
			CLElementBase element = owner as CLElementBase;
			if (element == null)
				return false;

			Type type = owner.GetType();
			string parameterName = ParameterOf(type, memberName);
			if (string.IsNullOrEmpty(parameterName))
				return false;

			// No list, or no parameter of that name, means nothing is written and false is
			// returned.
			if (element.ParameterList == null) return false;
			CLParameterBase parameter = element.ParameterList[parameterName];
			if (parameter == null) return false;

			System.Reflection.PropertyInfo property =
				type.GetProperty (memberName, BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
			if (property != null)
			{
				// Any property type other than int, double or bool is treated as a string. The
				// cast to string throws InvalidCastException for other types.
				if (property.PropertyType == typeof(int))
				{
					int intValue = parameter.I;
					int propValue = (int)property.GetValue(owner, null);
					// With IndexOffset, the member holds a zero-based value and the parameter a
					// one-based one, e.g. member 0 is written as parameter 1. The parameter is
					// written only when the value differs.
					if (HasIndexOffset (owner, memberName)) propValue++;
					if (propValue != intValue) parameter.I = propValue;
				}
				else if (property.PropertyType == typeof(double))
				{
					double doubleValue = parameter.D;
					double propValue = (double)property.GetValue(owner, null);
					if (propValue != doubleValue) parameter.D = propValue;
				}
				else if (property.PropertyType == typeof(bool))
				{
					bool boolValue = parameter.B;
					bool propValue = (bool)property.GetValue(owner, null);
					if (propValue != boolValue) parameter.B = propValue;
				}
				else
				{
					string stringValue = parameter.S;
					string propValue = (string)property.GetValue(owner, null);
					// A null member counts as empty, so it equals an empty parameter and causes no
					// write.
					if (propValue == null) propValue = string.Empty;
					if (propValue != stringValue) parameter.S = propValue;
				}

				return true;
			}

			System.Reflection.FieldInfo field =
				type.GetField (memberName, BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
			if (field != null)
			{
				// Unlike the property branch, fields are written unconditionally; int fields get
				// the same index offset.
				if (field.FieldType == typeof(int))
					parameter.I = (int)field.GetValue(owner) + (HasIndexOffset(owner, memberName) ? 1 : 0);
				else if (field.FieldType == typeof(double))
					parameter.D = (double)field.GetValue(owner);
				else if (field.FieldType == typeof(bool))
					parameter.B = (bool)field.GetValue(owner);
				else
					parameter.S = (string)field.GetValue(owner);

				return true;
			}

			return false;
		}


		/// <summary>
		/// Writes the value of the parameter to the member that is marked with its name
		/// </summary>
		/// <param name="owner">The field or property owner</param>
		/// <param name="param">The CLParameterBase parameter</param>
		/// <returns></returns>
		public static bool SetPropertyOf(object owner, CLParameterBase param)
		{
			if (param == null)
				return false;
			// Parameters outside the ParameterHasNameAttribute list are never copied to a member.
			if (!ParameterHasNameAttribute(param.Name))
				return false;
			if (!(owner is CLElementBase))
				return false;

			Type type = owner.GetType();
			string propertyName = PropertyOf(type, param);
			if (string.IsNullOrEmpty(propertyName))
				return false;

			int intValue = param.I;
			// This reverses the offset applied in SetParameterOf, e.g. parameter 3 becomes member
			// value 2. It is computed once and used only for int members.
			if (HasIndexOffset(owner, propertyName))
				intValue--;

			// property:
			System.Reflection.PropertyInfo property =
				type.GetProperty (propertyName, BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);

			if (property != null)
			{
				if (property.PropertyType == typeof(int))
				{
					if ((int)property.GetValue(owner, null) != intValue)
						property.SetValue(owner, intValue, null);
				}
				else if (property.PropertyType == typeof(double))
				{
					if ((double)property.GetValue(owner, null) != param.D)
						property.SetValue(owner, param.D, null);
				}
				else if (property.PropertyType == typeof(bool))
				{
					if ((bool)property.GetValue(owner, null) != param.B)
						property.SetValue(owner, param.B, null);
				}
				else
				{
					// A null member value is compared as empty so that an empty parameter does not
					// overwrite it.
					string stringValue = (string)property.GetValue(owner, null);
					if (stringValue == null)
						stringValue = string.Empty;

					if (stringValue != param.S)
						property.SetValue(owner, param.S, null);
				}

				return true;
			}

			// field:
			System.Reflection.FieldInfo field =
				type.GetField (propertyName, BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);

			if (field != null)
			{
				if (field.FieldType == typeof(int))
					field.SetValue(owner, intValue);
				else if (field.FieldType == typeof(double))
					field.SetValue(owner, param.D);
				else if (field.FieldType == typeof(bool))
					field.SetValue(owner, param.B);
				else
					field.SetValue(owner, param.S);

				return true;
			}

			return false;
		}


		// Protected methods
		protected static bool ParameterHasNameAttribute(Enum name)
		{
			return ParameterHasNameAttribute(name.ToString());
		}

		/// <summary>
		/// These are the only parameter names that PropertyOf and SetPropertyOf will map back to
		/// members.
		/// </summary>
		protected static bool ParameterHasNameAttribute(string name)
		{
			switch (name)
			{
			case "Name":
			case "Enable":
			case "HierVisible":
			case "IPAddress":
			case "MachineName":
			case "Number":
			case "OPCServerProtocol":
			case "OPCServerUrl":
			case "ResVisible":
			case "SerialNumber":
			case "Slot":
			case "Visible":

			case "EquipmentId":
			case "HardwareVersion":
			case "LanAIPAddress":
				return true;
			}

			return false;
		}


		#region Private Fields

		private string _ParameterName;
		private bool _IndexOffset;

		#endregion // Private Fields
	}
}
