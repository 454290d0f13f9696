using System;
using System.Reflection;

namespace NorsaVex.CMM.Common
{
	/// <summary>
	/// Attribute for additional texte for Backend-Enumeration-Items
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class BackendEnumAttribute : System.Attribute 
	{
		private Enum _Value;

	    /// <summary>
		/// Initialize new Instance of the <see cref="BackendEnumAttribute"/> class.
		/// </summary>
		public BackendEnumAttribute():base()
		{
		}

		/// <summary>
		/// Initialize new Instance of the <see cref="BackendEnumAttribute"/> class.
		/// </summary>
		/// <param name="value">Initial value to store.</param>
		public BackendEnumAttribute(object value):base()
		{
			// Accepts only values whose direct base type is Enum, which means any enum value;
			// anything else throws ArgumentException.
			if(value.GetType().BaseType != typeof(Enum))
			{
				throw new ArgumentException("value");
			}
			// Store initial value
            _Value = (Enum)value;
		}

		/// <summary>
		/// Gets the corresponding backend-enumeration item.
		/// </summary>
		public System.Enum Value
		{
			get{ return _Value; }
			set{ _Value = value; }
		}

		/// <summary>
		/// Gets the text of the corresponding backend-enumeration item.
		/// </summary>
		public string Text
		{
			get
			{
				// Throws if no value was ever set through the parameterless constructor or the
				// setter.
				return _Value.ToString();
			}
		}

		/// <summary>
		/// Return the attribute for an Enumeration-Item type/value pair
		/// </summary>
		/// <param name="enValue">The Enum Item</param>
		/// <returns>The Attribute if found</returns>
		private static BackendEnumAttribute GetAttribute(Enum enValue)
		{
			if (enValue == null)
			{
				//  return null if no enum instance	
				return null;
			}

			// Get class type for the enum
			var enType = enValue.GetType();

			// Run through the Fields of this type
			foreach(FieldInfo fInfo in enType.GetFields())
			{
				// Looking for the Name
				if(fInfo.Name == Enum.GetName(enType, enValue) )
				{
					var attributes = fInfo.GetCustomAttributes(typeof(BackendEnumAttribute), false);

				    // Return the first if there was a match.
					if ((attributes != null) && (attributes.Length > 0))
					{
						return (BackendEnumAttribute)attributes[0];
					}
				}
			}

		    // Not found
			return null;
		}

		/// <summary>
		/// Returns the Corresponding Enum-Item of a design-time Enum by a backend Enum-Item
		/// </summary>
		/// <param name="enValue">The enum-instance to process.</param>
		/// <returns>The corresponding Enum-Item if there was one</returns>
		public static Enum GetEnum(Enum enValue)
		{
			var attrib = GetAttribute(enValue);

			// Null when the value is null, has no name, or carries no attribute.
			return attrib != null ? attrib.Value : null;
		}
	}
}
