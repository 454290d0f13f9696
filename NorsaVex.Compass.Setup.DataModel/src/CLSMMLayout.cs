using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// Description of SMM Layout
	/// </summary>
	[CLXmlNodeName("SMMLayout")]
	public class CLSMMLayout : CLLayoutBase
	{
		#region constructors
		public CLSMMLayout()
		{
			Initialize();
		}
		/// <summary>
		/// Initialize runs before the copy, so copied state is not overwritten by defaults. A null
		/// source leaves a default layout.
		/// </summary>
		public CLSMMLayout(CLSMMLayout source)
		{
			Initialize();
			if (source != null)
				CopyFrom(source);
		}
		public virtual void CopyFrom(CLSMMLayout source)
		{
			if (source == null)
				return;
			base.CopyFrom(source);
		}
		public CLSMMLayout(IOwner owner)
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
			return "SMMLayout";
		}

		/// <summary>
		/// Clears the CLSMMLayout object.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
		}
		/// <summary>
		/// Save the CLSMMLayout object to xml element.
		/// </summary>
		/// <param name="element"></param>
		public override void SaveToXml(CLXmlElement element)
		{
			if (IsEmpty)
				return;

			// The SMMLayout child element is added first, and the base class writes into it.
			// Nothing is written when IsEmpty is true.
			CLXmlElement elem = element.AppendChild(this.GetXmlName());
			base.SaveToXml(elem);
		}

		#endregion
	}
}
