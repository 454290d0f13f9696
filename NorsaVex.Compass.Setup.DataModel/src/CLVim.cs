/*
 * Models a Vim module that carries an IP address alongside the parameters managed by CLModule. The
 * address setter checks the value against the owning plant. XML loading feeds the host through
 * that setter, and saving writes it back as an IPAddress child with a Host attribute. Verify adds
 * a duplicate-address error and a netmask format check to the base messages.
 */
using System;
using System.Collections;
using NorsaVex.Compass.Setup.XmlTransmitter;
using System.Text.RegularExpressions;
using NorsaVex.Compass.Setup.DataModel.Validation;

namespace NorsaVex.Compass.Setup.DataModel
{
  [CLXmlNodeName("Vim")]
	public class CLVim : CLModule, IVerifiable
	{
    protected string _IPAddress;

    public CLVim()
		{
			Initialize();
		}

		private  void Initialize()
		{
      // A fixed application id is assigned on every construction, before any XML is read.
      base._ApplicationId = "VI-6080";
		}

    public    override string GetXmlName()
    {
      return "Vim";
    }
  
    public    override bool HasUniqueId()
    {
      return true;
    }

    public    override bool HasUniqueName()
    {
      return true;
    }

    [CLParameterName("IPAddress")]
    public string IPAddress
    {
      get {return _IPAddress;}
      set
      {
        // When the plant check returns a result below EValidationResult.Valid, the address is
        // replaced with an empty string. A rejected address therefore clears the field instead of
        // keeping the old value.
        string ip = value;
        // Check for an EXISTING plant, because it is also used to FILL it with NEW items!! (Load run on this module/the ip address)
        if (this.Plant != null && (int)this.Plant.CheckIPAddress(this, value) < (int)EValidationResult.Valid)
          ip = String.Empty;
        // The modified flag and OnChanged fire only when the stored value really changes.
        // Assigning the same address again still reports the parameter through SetParameterOf.
        if (_IPAddress != ip)
        {
          _IPAddress = ip;
          _ModifiedFlag = true;
          CLParameterNameAttribute.SetParameterOf(this, "IPAddress");
          OnChanged();
        }
        else
          CLParameterNameAttribute.SetParameterOf(this, "IPAddress");
      }
    }
  
    protected override void InternalPropagateRackbench(CLRackbench rackbench, ArrayList all)
    {
      foreach (CLParameterBase parameter in all)
        parameter.SMRackbench = rackbench;
    }

    public    override CLModule Module
    {
      get{return this;}
    }

    public    override void CreateReferences()
    {
      // Runs the EquipmentId setter with its current value before the base registers element ids.
      this.EquipmentId = EquipmentId;
      // First call base to register all module element ids
      base.CreateReferences();
    }

    public    override void ReadFromXmlClass(XLSetupBase member)
    {
      if (!(member is XLVim))
        return;
      XLVim xVim = member as XLVim;
      // An absent or empty host leaves the current address untouched instead of clearing it.
      if (xVim.IPAddress != null && xVim.IPAddress.Host != null && xVim.IPAddress.Host.Length > 0)
        this.IPAddress = xVim.IPAddress.Host;
      base.ReadFromXmlClass(member);
    }
  
    public    override void SaveToXml(CLXmlElement element)
    {
      CLXmlElement thisElement = element.AppendChild(GetXmlName());
      base.SaveToXml(thisElement);

      // Empty addresses are not written, matching the read side, which ignores an empty host.
      if (_IPAddress != null && _IPAddress.Length > 0)
      {
        CLXmlElement ipAddress = thisElement.AppendChild("IPAddress");
        ipAddress.AppendAttribute("Host", _IPAddress);
      }
    
    }

    public    override IList ListOf(IMember member)
    {
      if (member is CLChannel)
        return _ElementList;
      else
        return base.ListOf(member);
    }

    #region IVerifiable Members

    public XLMessage[] Verify()
    {
      ArrayList messages = new ArrayList();
      XLMessage[] baseMessages = base.Verify();
      if (baseMessages != null)
        messages.AddRange(baseMessages);

      // Repeats the setter's plant check, so an address that became a duplicate after it was set
      // is still reported.
      if (this.Plant != null && (int)this.Plant.CheckIPAddress(this, this.IPAddress) < (int)EValidationResult.Valid)
        messages.Add(new XLMessage(XTMessageType.Error ,CLTextRepository.Instance.GetTextFormatString("Validate.VC6000.DuplicateAddress"))); 
        
      // check of validity of netmask done here instead of ConditionSet in CLValidationProvider.
      CLParameterBase netmask = base.ParameterList[EVimParameterNames.Netmask];
      if (netmask != null)
      {
        string val = netmask.Val;
        string pattern =
          @"^((0|1(28|92)|2(24|4(0|8)|5(2|4|5)))\.0\.0\.0|"  +
          @"255\.(0|1(28|92)|2(24|4(0|8)|5(2|4|5)))\.0\.0|" +
          @"255\.255\.(0|1(28|92)|2(24|4(0|8)|5(2|4|5)))\.0|" +
          @"255\.255\.255\.(0|1(28|92)|2(24|4(0|8)|5(2|4|5))))$";
        if (! Regex.IsMatch(val, pattern, RegexOptions.Compiled))        
          messages.Add(new XLMessage(XTMessageType.Error , CLTextRepository.Instance.GetTextFormatString("Validate.VC6000.Netmask")));    
      }

      // Returns null rather than an empty array when nothing was reported.
      return messages.Count > 0 ? (XLMessage[])messages.ToArray(typeof(XLMessage)) : null;
    }
    #endregion
  }
}
