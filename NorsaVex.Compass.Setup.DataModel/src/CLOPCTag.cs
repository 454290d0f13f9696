/*
 * Keeps one OPC tag: an address split into block name, block number and parameter, plus a metafile
 * index, packet ID, rackbench range and read/write/compare switches. The address is parsed on set
 * and rebuilt on get, so the three parts are its only storage. The rackbench setters push their
 * value into RackbenchRange and then re-evaluate it, so the tag's OPC actions are enabled only
 * while the range reports IsTransferred. ReadFromXmlClass loads the tag from its XML class, and
 * SaveToXml writes it back, omitting defaults. Every effective change raises Changed.
 */
using System;
using System.Text.RegularExpressions;

using log4net;
using log4net.Config;

using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.PacketFiles;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
	/// <summary>
	/// CLOPCTag.<br></br>
	/// An OPC Tag contains one more or parameters for read/write actions dependent on Mainrack/Submodule.<br></br>
	/// </summary>
	public class CLOPCTag
	{
		#region member variables
		internal static readonly ILog Logger = LogManager.GetLogger("DataModel");

		/// <summary>
		/// The three address parts that the OPCUrl getter joins and its setter splits.
		/// </summary>
		protected string _BlockName, _BlockNumber, _OPCParam;
		protected int _MetafileIndex;
		protected int _OPCPosition;
		/// <summary>
		/// Set only by EvalRackbenchFlags; it masks the three action flags in their getters without
		/// altering their stored values.
		/// </summary>
		private bool _OPCEnabled = true;
		protected bool _OPCRead = true, _OPCWrite = true, _OPCCompare = true;

		public CLPacketID PacketID = new CLPacketID();
		public CLRackbenchRange RackbenchRange = new CLRackbenchRange();
		/// <summary>
		/// Each tag starts with its own rackbench objects, but the property setters replace them
		/// with the instance passed in.
		/// </summary>
		protected CLRackbench _CIRackbench = new CLRackbench();
		protected CLRackbench _SMRackbench = new CLRackbench();

		/// <summary>
		/// Lazy prefix, trailing digits, a slash, then a last segment with no slash:
		/// "Block12/Param" gives "Block", "12", "Param", and "A/B/C" gives "A/B", "", "C".
		/// </summary>
		private static Regex _Regex = new Regex(@"^(.*?)([0-9]*)/([^/]*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		#endregion // member variable

		#region Constructor(s)/Descructor
		public CLOPCTag()
		{
			// -1 means no metafile: SaveToXml skips the Metafile element for negative values, and
			// ReadFromXmlClass restores -1 when it is absent.
			_MetafileIndex = -1;
		} // CLOPCTag()

		public CLOPCTag(CLOPCTag source)
		{
			OPCUrl = source.OPCUrl;
			MetafileIndex = source.MetafileIndex;
			// The raw fields are copied directly because the public getters return values already
			// masked by _OPCEnabled.
			_OPCRead = source._OPCRead;
			_OPCWrite = source._OPCWrite;
			_OPCCompare = source._OPCCompare;
			_OPCEnabled = source._OPCEnabled;
			
			// CopyFrom fills the objects this instance already owns, so no rackbench or packet
			// object is shared with the source.
			RackbenchRange.CopyFrom(source.RackbenchRange);
			CIRackbench.CopyFrom(source.CIRackbench);
			SMRackbench.CopyFrom(source.SMRackbench);
			
			PacketID.CopyFrom(source.PacketID);
		} // CLOPCTag()
		#endregion // Main

		#region Methods / Properties
		public override string ToString()
		{
			// Example: a URL of "Block12/Param" and an index of 3 give "Block12/Param #3"; a null
			// URL prints as an empty string.
			return string.Format("{0} #{1}", OPCUrl ?? "", MetafileIndex.ToString());
		} // ToString()

		#region BlockName / BlockNumber / OPCParam / Metafile
		public string OPCUrl {
			get {
				// Either block part being non-empty forces the "name+number/param" form; otherwise
				// only the parameter is returned, without a slash.
				return (!string.IsNullOrEmpty(_BlockName) || !string.IsNullOrEmpty(_BlockNumber)) ? string.Format("{0}{1}/{2}", _BlockName, _BlockNumber, _OPCParam) : _OPCParam;
			}
			set {
				string blockName = null, blockNumber = null, opcParam = null;
				
				// The comparison is against the rebuilt URL, so a value that reproduces the
				// current address changes nothing and raises no event.
				if (OPCUrl != value) {
					// A null or empty value clears all three parts to null.
					if(!(value == null || value.Length == 0)){
						opcParam = value;
						Match m = _Regex.Match(value);
						// When no slash is present the match fails and the whole value becomes the
						// parameter, with both block parts null.
						if (m.Success && m.Groups.Count == 4)
						{
							blockName = m.Groups[1].ToString();
							blockNumber = m.Groups[2].ToString();
							opcParam = m.Groups[3].ToString();
						}
					}
					_BlockName = blockName;
					_BlockNumber = blockNumber;
					_OPCParam = opcParam;
					OnChanged();
				}
			}
		} // BlockName

		public string BlockName {
			get {
				return _BlockName;
			}
			set {
				if (_BlockName != value) {
					_BlockName = value;
					OPCUrl = OPCUrl;
					OnChanged();
				}
			}
		}
		public string BlockNumber {
			get {
				return _BlockNumber;
			}
			set {
				if (_BlockNumber != value) {
					_BlockNumber = value;
					OPCUrl = OPCUrl;
					OnChanged();
				}
			}
		}
		public string OPCParam {
			get {
				return _OPCParam;
			}
			set {
				if (_OPCParam != value) {
					_OPCParam = value;
					OPCUrl = OPCUrl;
					OnChanged();
				}
			}
		}
		public virtual int MetafileIndex {
			get {
				return _MetafileIndex;
			}
			set {
				if (_MetafileIndex != value) {
					_MetafileIndex = value;
					OnChanged();
				}
			}
		}
		#endregion // BlockName / BlockNumber / OPCParam / Metafile
		
		#region Rackbenches
		/// <summary>
		/// Gets / Sets if Tag can be read from OPC
		/// </summary>
		public virtual bool OPCRead {
			get {
				// Example: with _OPCRead true but the range not transferred, this returns false;
				// the stored true is kept for later.
				return (_OPCEnabled && _OPCRead);
			}
			set {
				if (_OPCRead != value) {
					_OPCRead = value;
					OnChanged();
				}
			}
		} // OPCRead
		
		/// <summary>
		/// Gets / Sets if Tag can be written to OPC
		/// </summary>
		public virtual bool OPCWrite {
			get {
				return (_OPCEnabled && _OPCWrite);
			}
			set {
				if (_OPCWrite != value) {
					_OPCWrite = value;
					OnChanged();
				}
			}
		} // OPCWrite
		
		/// <summary>
		/// Gets / Sets if Tag can be compared to OPC values
		/// </summary>
		public virtual bool OPCCompare {
			get {
				return (_OPCEnabled && _OPCCompare);
			}
			set {
				if (_OPCCompare != value) {
					_OPCCompare = value;
					OnChanged();
				}
			}
		} // OPCCompare

		/// <summary>
		/// Gets / Sets CIRackbench.
		/// </summary>
		public CLRackbench CIRackbench {
			get {
				return _CIRackbench;
			}
			set {
				// The old IsTransferred is captured before the new rackbench reaches
				// RackbenchRange, so EvalRackbenchFlags can detect a change. Changed is raised
				// only if that flag flips.
				if (!_CIRackbench.IsEqual(value)) {
					_CIRackbench = value;
					bool oldTransferred = RackbenchRange.IsTransferred;
					RackbenchRange.CIRackbench = _CIRackbench;
					EvalRackbenchFlags(oldTransferred);
				}
			}
		} // CIRackbench

		/// <summary>
		/// Gets / Sets SMRackbench.
		/// </summary>
		public virtual CLRackbench SMRackbench {
			get {
				return _SMRackbench;
			}
			set {
				if (!_SMRackbench.IsEqual(value)) {
					_SMRackbench = value;
					bool oldTransferred = RackbenchRange.IsTransferred;
					RackbenchRange.SMRackbench = _SMRackbench;
					EvalRackbenchFlags(oldTransferred);
				}
			}
		} // SMRackbench

		protected void EvalRackbenchFlags(bool oldTransferred)
		{
			// Enable OPC Tags when Transferred is true, but leave OPC settings at last state
			if (RackbenchRange.IsTransferred) {
				_OPCEnabled = true;
			}
			else {
				_OPCEnabled = false;
			}
			// fire changed() when IsTransferred changes only
			if (oldTransferred != RackbenchRange.IsTransferred) {
				OnChanged();
			}
		} // EvalRackbenchFlags()
		
		/// <summary>
		/// Gets IsDisplayed.
		/// </summary>
		public bool IsDisplayed {
			get {
				return RackbenchRange.IsDisplayed;
			}
		} // IsDisplayed

		/// <summary>
		/// Gets IsTransferred.
		/// </summary>
		public bool IsTransferred {
			get {
				return RackbenchRange.IsTransferred;
			}
		} // IsTransferred
		#endregion // Rackbenches
		
		#region Xml
		/// <summary>
		/// Initializes all relevant properties from XtractorNet class.
		/// </summary>
		/// <param name="xmlElement">XtractorNet OPCTag class.</param>
		public void ReadFromXmlClass(XTOPCTag xmlElement)
		{
			// A missing element or an empty value both reset the address to empty.
			if (xmlElement.OPCUrl != null && !string.IsNullOrEmpty(xmlElement.OPCUrl.Value))
			{
				OPCUrl = xmlElement.OPCUrl.Value;
			}
			else
			{
				OPCUrl = string.Empty;
			}
			if (xmlElement.Metafile != null)
			{
				MetafileIndex = xmlElement.Metafile.Index;
			}
			else
			{
				MetafileIndex = -1;
			}
			// Each action flag is overwritten only when its attribute exists; absent ones keep
			// their current value, which is true on a new tag.
			if (xmlElement.OPCActions != null)
			{
				if (xmlElement.OPCActions.Read != null)
				{
					OPCRead = Convert.ToBoolean(xmlElement.OPCActions.Read);
				}
				if (xmlElement.OPCActions.Write != null)
				{
					OPCWrite = Convert.ToBoolean(xmlElement.OPCActions.Write);
				}
				if (xmlElement.OPCActions.Compare != null)
				{
					OPCCompare = Convert.ToBoolean(xmlElement.OPCActions.Compare);
				}
			}
			if (xmlElement.RackbenchRange != null)
			{
				// The same before/after IsTransferred check as in the rackbench setters keeps
				// _OPCEnabled in step with the loaded range.
				bool oldTransferred = RackbenchRange.IsTransferred;
				RackbenchRange.ReadFromXmlClass(xmlElement.RackbenchRange);
				EvalRackbenchFlags(oldTransferred);
			}
			if (xmlElement.PacketID != null)
			{
				PacketID.ReadFromXmlClass(xmlElement.PacketID);
			}
		} // ReadFromXmlClass(XTOPCTag xmlElement)

		/// <summary>
		/// Save parameter to xml.
		/// </summary>
		/// <param name="element"></param>
		public void SaveToXml(CLXmlElement element)
		{
			CLXmlElement tagElement = element.AppendChild("OPCTag");

			// The OPCUrl element is always written; its Value attribute appears only for a
			// non-empty address.
			if (string.IsNullOrEmpty(this.OPCUrl))
			{
				CLXmlElement urlElement = tagElement.AppendChild("OPCUrl");
			}
			else
			{
				CLXmlElement urlElement = tagElement.AppendChild("OPCUrl");
				urlElement.AppendAttribute("Value", this.OPCUrl);
			}
			if (this.MetafileIndex >= 0)
			{
				CLXmlElement metaElement = tagElement.AppendChild("Metafile");
				metaElement.AppendAttribute("Index", this.MetafileIndex.ToString());
			}
			
			CLXmlElement opcactionsElement = tagElement.AppendChild("OPCActions");
			// The raw fields are saved, not the masked getters, so a disabled tag does not persist
			// as false. When all three are true the OPCActions element is left without attributes,
			// and reading it back leaves the defaults in place.
			if (!this._OPCRead  || !this._OPCWrite || !this._OPCCompare )		// write all actions if not all enabled
			{
				opcactionsElement.AppendAttribute("Read", this._OPCRead.ToString());
				opcactionsElement.AppendAttribute("Write", this._OPCWrite.ToString());
				opcactionsElement.AppendAttribute("Compare", this._OPCCompare.ToString());
			}
			
			if (this.RackbenchRange.IsValid) {
				CLXmlElement rbRangeElement = tagElement.AppendChild("RackbenchRange");
				RackbenchRange.SaveToXml(rbRangeElement);
			}
			// A PacketID is written only when it carries a packet type or a non-negative position.
			if (this.PacketID.PacketType != EPacketType.None || this.PacketID.PacketPosition >= 0) {
				CLXmlElement packetElement = tagElement.AppendChild("PacketID");
				PacketID.SaveToXml(packetElement);	
			}
		} // SaveToXml()
		#endregion // Xml

		#region Changed event
		public event EventHandler Changed;
		protected virtual void OnChanged()
		{
			// The null check lets a tag raise the event with no subscribers, which is the case
			// during the copy constructor.
			if (Changed != null) {
				Changed(this, EventArgs.Empty);
			}
		} // OnChanged()
		#endregion // Propertychanged event
		#endregion // Methods / Properties
	} // CLOPCTag

} // NorsaVex.Compass.Setup.DataModel
