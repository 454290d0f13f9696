using System;
using System.Reflection;

namespace NorsaVex.Compass.Setup.XmlTransmitter
{
	/// <summary>
	/// Display text of an enum member, and the short value-type name the CMM configuration uses
	/// for it. Without CMMText the CMM name is the member name in lower case.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class CLEnumTextAttribute : Attribute
	{
		private string _Text;

		public CLEnumTextAttribute(string text)
		{
			_Text = text;
		}

		public string Text
		{
			get { return _Text; }
		}

		public string CMMText { get; set; }

		private static CLEnumTextAttribute GetAttribute(object value)
		{
			if (value == null)
				return null;
			FieldInfo field = value.GetType().GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
			if (field == null)
				return null;
			return GetCustomAttribute(field, typeof(CLEnumTextAttribute)) as CLEnumTextAttribute;
		}

		/// <summary>
		/// The text given to the member, else the member name.
		/// </summary>
		public static string GetText(object value)
		{
			CLEnumTextAttribute attribute = GetAttribute(value);
			if (attribute != null && attribute.Text != null)
				return attribute.Text;
			return value == null ? string.Empty : value.ToString();
		}

		public static string GetCMMText(object value)
		{
			CLEnumTextAttribute attribute = GetAttribute(value);
			if (attribute != null && attribute.CMMText != null)
				return attribute.CMMText;
			return value == null ? string.Empty : value.ToString().ToLowerInvariant();
		}
	}
}
