/*
 * Holds a text parameter whose setter trims NTP server names, truncates to MaxD characters and
 * hands module or channel names to the owning element before storing them through the base class.
 * Values arriving over OPC are re-encoded from the plant code page into the submitted one, then
 * filtered or trimmed by parameter name. CheckValue runs the base validation first, then applies
 * IP-address or netmask syntax checks chosen from the parameter name.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

using NorsaVex.Compass.Setup;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.DataModel
{
  /// <summary>
  /// Description of CLStringParameter.
  /// </summary>
  [CLXmlNodeName("StringParameter")]
  public class CLStringParameter : CLParameterBase, IValues
  {
      #region constructors

      public CLStringParameter()
      {
          Initialize();
      }
      public CLStringParameter(string name)
          : base(name)
      {
          Initialize();
      }
      public CLStringParameter(System.Enum name)
          : base(name)
      {
          Initialize();
      }
      #endregion
      #region initialization

      void Initialize()
      {
      }
      #endregion
      #region members specific to database

      /// <summary>
      /// This method returns the XML tag name for this object.
      /// </summary>
      public override string GetXmlName()
      {
          return "StringParameter";
      }
      #endregion
      #region custom accessors

      /// <summary>
      /// Property test-function (internal value).
      /// </summary>
      public override string Val
      {
          get
          {
              return _Val;
          }
          set
          {
              string str = value;
              if (Name.StartsWith("NTPServer") && str != null)
                  str = str.Trim();

              // MaxD is cast to int, so zero or a negative value disables truncation; with MaxD
              // 15, a 16-character input keeps only its first 15 characters.
              int len = (int)MaxD;
              if (len > 0 && str != null)
              {
                  if (str.Length > len)
                      str = str.Substring(0, len);
              }
              // MODULE and CHANNEL name must comply with naming restrictions
              // and be checked by the owner
              if (Name == "Name")
              {
                  // The owner sees the already trimmed and truncated string before base.Val stores
                  // it.
                  if (Owner is CLSMM || Owner is CLChannel)
                  {
                      (Owner as CLElementBase).InitializeNodeName(str);
                  }
              }
              base.Val = str;
          }
      }

      public override void SetOPCValue(string opcUrl, int codePage, string opcValue)
      {
          ShowParameterInfo("setting OPCValue to '{2}', current Val '{1}', Tag {3}, CP {4}",
                  ToString(), Val, opcValue, opcUrl, codePage);

          // A code page of -1 raises BaseException before any encoding is attempted.
          if (codePage == -1)
              throw new BaseException(string.Format("No valid CodePage submitted to StringParameter {0}",ToString()));

          // Re-interprets the bytes of the plant code page in the submitted code page
          byte[] arrBytes = Encoding.GetEncoding(Plant.Codepage).GetBytes(opcValue);
          // The value is turned into bytes with the plant code page and read back with the
          // submitted one, so the same bytes are interpreted in another character set.
          string val = Encoding.GetEncoding(codePage).GetString(arrBytes);

          if (Name == "Name" && (Owner is CLSMM || Owner is CLChannel))
          {
              // A rejected name leaves OPCVal unchanged.
              if ((Owner as CLElementBase).FilterNodeName(val))
                  OPCVal = val;
          }
          else
          {
              if (Name.StartsWith("NTPServer"))
                  OPCVal = val.Trim();
              else
                  OPCVal = val;
          }
      }

      public override void TransferOPCValue(bool accept)
      {
          base.TransferOPCValue(accept);
      }

      protected override EParameterErrors CheckValue(string str)
      {
          // Name-based syntax checks run only when the base check reports NoError.
          EParameterErrors dbResult = base.CheckValue(str);
          if (dbResult == EParameterErrors.NoError)
          {
              if (Name.StartsWith("NTPServer") ||
                  Name.EndsWith("IPAddress") ||
                  (Name.EndsWith("Gateway") && str != "none" && str != "0.0.0.0"))
              {
                  // The trimmed address written back through ref only changes the local str, not
                  // the caller's value.
                  dbResult = CheckIPSyntax(ref str);
              }
              else if (Name.EndsWith("Netmask"))
              {
                  dbResult = CheckNMSyntax(ref str);
              }
          }
          return dbResult;
      }

      protected EParameterErrors CheckIPSyntax(ref string address)
      {
          if (address == null)
              return EParameterErrors.InputEmpty;
          // Trimming comes before the length test, so a whitespace-only address gives InputEmpty
          // rather than InputIllegal.
          address = address.Trim();
          if (address.Length == 0)
              return EParameterErrors.InputEmpty;

          // The first octet must be 1 to 254 and the last 1 to 255, while the two middle octets
          // allow 0 to 255 without leading zeros.
          Regex r = new Regex("^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-4])(\\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){2}(\\.([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5]))$");

          if (!r.IsMatch(address))
              return EParameterErrors.InputIllegal;

          return EParameterErrors.NoError;
      }
      protected EParameterErrors CheckNMSyntax(ref string address)
      {
          if (address == null)
              return EParameterErrors.InputEmpty;
          address = address.Trim();
          if (address.Length == 0)
              return EParameterErrors.InputEmpty;

          // Only contiguous masks match: octets before the partial one are 255, it takes one of
          // the listed values, and all later octets are 0.
          Regex r = new Regex("^(255\\.255\\.255\\.(0|128|192|224|240|248|252|254|255))$|^(255\\.255\\.(0|128|192|224|240|248|252|254|255)\\.0)$|^(255\\.(0|128|192|224|240|248|252|254|255)\\.0\\.0)$|^((0|128|192|224|240|248|252|254|255)\\.0\\.0\\.0)$");

          if (!r.IsMatch(address))
              return EParameterErrors.InputIllegal;

          return EParameterErrors.NoError;
      }
      #endregion
  }
}
