using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Description of the contained SMMType Property page DataPoints.
	/// </summary>
	[CLXmlNodeName("PropertyLayout")]
	public class CLPropertyLayout : CLLayoutBase
	{
		#region constructors
		public CLPropertyLayout()
		{
			Initialize();
		}
		public CLPropertyLayout(IOwner owner)
			: base(owner)
		{
			Initialize();
		}
		#endregion
		#region initialization

		void Initialize()
		{
		}
		#endregion
		#region ICLXmlSerialize members

		/// <summary>
		/// This method returns the XML tag name for this object.
		/// </summary>
		/// <returns></returns>
		public override string GetXmlName()
		{
			return "PropertyLayout";
		}

		/// <summary>
		/// Clears the CLPropertyLayout object.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
		}
		/// <summary>
		/// Save the CLPropertyLayout object to xml element.
		/// </summary>
		/// <param name="element"></param>
		public override void SaveToXml(CLXmlElement element)
		{
			if (IsEmpty)
				return;

			// The PropertyLayout wrapper element is added first, and the base class writes its
			// content inside it. An empty layout writes nothing at all.
			CLXmlElement elem = element.AppendChild(this.GetXmlName());
			base.SaveToXml(elem);
		}

		#endregion
	}
}
