using System;
using System.Reflection;

namespace NorsaVex.CMM.Common
{
	/// <summary>
	/// Attribute for additional texte for Enumeration-Items
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class EnumTextAttribute : System.Attribute 
	{
		/// <summary>
		/// Null when the parameterless constructor is used and Text is never set.
		/// </summary>
		private string _Text;

	    /// <summary>
		/// Initialize new Instance of the <see cref="EnumTextAttribute"/> class.
		/// </summary>
		public EnumTextAttribute():base()
		{
		}

		/// <summary>
		/// Initialize new Instance of the <see cref="EnumTextAttribute"/> class.
		/// </summary>
		/// <param name="value">Initial value to store.</param>
		public EnumTextAttribute(object value):base()
		{
			// Store initial value
            _Text = value.ToString();
		}

		/// <summary>
        /// Gets or sets the text.
		/// </summary>
		public string Text
		{
			get{ return _Text; }
			set{ _Text = value; }
		}

		/// <summary>
		/// Return the attribute for an Enumeration-Item type/value pair
		/// </summary>
		/// <param name="enValue">The Enum Item</param>
		/// <returns>The Attribute if found</returns>
		private static EnumTextAttribute GetAttribute(Enum enValue)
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
				if( fInfo.Name == Enum.GetName(enType, enValue) )
				{
					var attributes = fInfo.GetCustomAttributes(typeof(EnumTextAttribute), false);

                    // Return the first if there was a match.
					if ((attributes != null) && (attributes.Length > 0))
					{
						return (EnumTextAttribute)attributes[0];
					}
				}
			}
			// Not found
			return null;
		}

		/// <summary>
		/// Returns the Text of an Enum-Item
		/// </summary>
		/// <param name="enValue">The enum-instance to process.</param>
		/// <returns>The Text if there was one</returns>
		public static string GetText(Enum enValue)
		{
			EnumTextAttribute attrib = GetAttribute(enValue);

			if(attrib != null)
			{
				return attrib.Text;
			}
			// Null, not the enum name, when the item has no attribute.
			return null;
		}
	}
}
