/*
 * Base for handlers that translate between setup model elements and XML transmitter objects.
 * CreateHandler picks a handler family by element type and returns null for any other element.
 * Every Read and Write overload throws NotImplementedException until a subclass overrides it, so a
 * handler supports only the XML types it overrides. The protected getters and setters find a
 * parameter by enum key on _Element or on a given element, log at debug level, and convert between
 * stored string values and typed values. They fall back to the caller's default when the element
 * or parameter is missing, or when parsing fails.
 */
using System;
using System.Globalization;
using System.Linq;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.DataModel.LookupLists;
using log4net;

namespace NorsaVex.Compass.Setup.Controller.VimConnection
{
   public class CLVimBaseHandler
   {
      /// <summary>
      /// The element that the overloads without an element argument act on; it is set once in the
      /// constructor.
      /// </summary>
      protected CLElementBase _Element;
      /// <summary>
      /// One static logger, named "VimConnection", is shared by every handler instance and
      /// subclass.
      /// </summary>
      protected static readonly ILog Logger = LogManager.GetLogger("VimConnection");

      public CLVimBaseHandler(CLElementBase element)
      {
         _Element = element;
      }

      /// <summary>
      /// A CLVim is checked before a CLChannel. The channel factory can itself return null for
      /// channel types it does not handle.
      /// </summary>
      public static CLVimBaseHandler CreateHandler(CLElementBase element)
      {
         if (element is CLVim)
         {
            return CLVimElementHandler.CreateHandler(element);
         }
         else if (element is CLChannel)
         {
            return CLVimChannelHandler.CreateHandler(element);
         }
         return null;
      }

      /// <summary>
      /// Each overload below has the same body. It throws unless a subclass overrides it for that
      /// XML type.
      /// </summary>
      virtual public void WriteXmlElement(Setup xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(Device xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(SetupVersion xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(SecureShell xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(AutoDiscovery xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(WebServer xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(NetworkTimeProtocol xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(Network xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(LimitsSeverity xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(LimitsDirected xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(Limits xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(Sensor xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(Sensitivity xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(Range xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(Unit xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(Linear xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(AuxiliaryChannel xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(Property xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(AuxiliaryVibrationChannel xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(CurvePoint[] xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(AuxiliaryBinaryChannel xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(AuxiliaryDevice xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(Auxiliary xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(Streaming xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(Binary xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(Trigger xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(Measurement xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(Speed xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(Filter xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(Channel xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(Strand xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(Circuit xml)
      {
         throwUp(xml);
      }
      virtual public void WriteXmlElement(SignalProcessing xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Setup xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Device xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(SetupVersion xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(SecureShell xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(AutoDiscovery xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(WebServer xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(NetworkTimeProtocol xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Network xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(LimitsSeverity xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(LimitsDirected xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Limits xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Sensor xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Sensitivity xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Range xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Unit xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Linear xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(AuxiliaryChannel xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Property xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(AuxiliaryVibrationChannel xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(CurvePoint[] xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(AuxiliaryBinaryChannel xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(AuxiliaryDevice xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Auxiliary xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Streaming xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Binary xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Trigger xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Measurement xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Speed xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Filter xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Channel xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Strand xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(Circuit xml)
      {
         throwUp(xml);
      }
      virtual public void ReadXmlElement(SignalProcessing xml)
      {
         throwUp(xml);
      }

      /// <summary>
      /// The message names the runtime class of the argument. A null argument makes xml.GetType()
      /// throw a NullReferenceException before this exception is built.
      /// </summary>
      private void throwUp(object xml)
      {
         throw new NotImplementedException(string.Format("Override for class {0} missing", xml.GetType().Name));
      }

      /// <summary>
      /// Only locates the parameter. The def argument appears in log text only, so each typed
      /// getter returns its own default when this returns null.
      /// </summary>
      protected CLParameterBase GetParameter(CLElementBase element, Enum parameter, string def)
      {
         if (element == null)
         {
            Logger.DebugFormat("{0}({1}): Null element for parameter {2}, providing default {3}",
                 "GetParameter()", "", parameter, def);
            return null;
         }
         var p = element.ParameterList[parameter];
         if (p == null)
         {
            Logger.DebugFormat("{0}({1}): Element has no parameter {2}, providing default {3}",
                 "GetParameter()", element.FullName, parameter, def);
            return null;
         }
         Logger.DebugFormat("{0}({1}): Getting Parameter {2}",
              "GetParameter()", element.FullName, parameter, def);
         return p;
      }

      protected string GetParameterString(Enum parameter, string def = "")
      {
         return GetParameterString(_Element, parameter, def);
      }
      /// <summary>
      /// Returns the parameter's OPC value string, or def when the element or parameter is missing.
      /// </summary>
      protected string GetParameterString(CLElementBase element, Enum parameter, string def = "")
      {
         var p = GetParameter(element, parameter, def);
         if (p == null) return def;
         return p.GetOPCValue();
      }

      protected string GetParameterUIString(Enum parameter, string def = "")
      {
         return GetParameterUIString(_Element, parameter, def);
      }
      /// <summary>
      /// Returns Val instead of the OPC value, so it pairs with SetParameterUIString rather than
      /// SetParameterString.
      /// </summary>
      protected string GetParameterUIString(CLElementBase element, Enum parameter, string def = "")
      {
         var p = GetParameter(element, parameter, def);
         if (p == null) return def;
         return p.Val;
      }

      protected bool GetParameterBool(Enum parameter, bool def = false)
      {
         return GetParameterBool(_Element, parameter, def);
      }
      /// <summary>
      /// Returns p.B directly. The default is used only when the parameter can't be found, not for
      /// any particular stored value.
      /// </summary>
      protected bool GetParameterBool(CLElementBase element, Enum parameter, bool def = false)
      {
         var p = GetParameter(element, parameter, def.ToString(CultureInfo.InvariantCulture));
         if (p == null) return def;
         return p.B;
      }

      protected int GetParameterInt(Enum parameter, int def = 0)
      {
         return GetParameterInt(_Element, parameter, def);
      }
      /// <summary>
      /// Parses with Int32.TryParse in the current culture. Text such as "1.5" fails to parse, so
      /// def is returned.
      /// </summary>
      protected int GetParameterInt(CLElementBase element, Enum parameter, int def = 0)
      {
         var p = GetParameter(element, parameter, def.ToString(CultureInfo.InvariantCulture));
         if (p == null) return def;
         var val = 0;
         if (!Int32.TryParse(p.GetOPCValue(), out val)) return def;
         return val;
      }

      protected double GetParameterDouble(Enum parameter, double def = 0.0)
      {
         return GetParameterDouble(_Element, parameter, def);
      }
      /// <summary>
      /// Parses with NumberStyles.Any and the invariant culture. For example, "1,000.5" yields
      /// 1000.5, and text that won't parse yields def.
      /// </summary>
      protected double GetParameterDouble(CLElementBase element, Enum parameter, double def = 0.0)
      {
         var p = GetParameter(element, parameter, def.ToString(CultureInfo.InvariantCulture));
         if (p == null) return def;
         var val = 0.0;
         if (!Double.TryParse(p.GetOPCValue(), NumberStyles.Any, CultureInfo.InvariantCulture, out val)) return def;
         return val;
      }

      protected double GetParameterFreq(Enum parameter, double def = 0.0)
      {
         return GetParameterFreq(_Element, parameter, def);
      }
      /// <summary>
      /// Works only on lookup parameters and parses their LookupId, not their value. For example,
      /// LookupId "50" gives 50.0. Any other parameter type returns def.
      /// </summary>
      protected double GetParameterFreq(CLElementBase element, Enum parameter, double def = 0.0)
      {
         var p = GetParameter(element, parameter, def.ToString(CultureInfo.InvariantCulture)) as CLLookupParameter;
         if (p == null) return def;
         var val = 0.0;
         if (!Double.TryParse(p.LookupId, NumberStyles.Any, CultureInfo.InvariantCulture, out val)) return def;
         return val;
      }

      protected bool GetParameterEnabled(Enum parameter, bool def = true)
      {
         return GetParameterEnabled(_Element, parameter, def);
      }
      /// <summary>
      /// A parameter counts as enabled only if it is both enabled and displayed. A missing
      /// parameter gives def, which is true by default.
      /// </summary>
      protected bool GetParameterEnabled(CLElementBase element, Enum parameter, bool def = true)
      {
         var p = GetParameter(element, parameter, def.ToString(CultureInfo.InvariantCulture));
         if (p == null) return def;
         return p.IsEnabled && p.IsDisplayed;
      }

      /// <summary>
      /// Counterpart of GetParameter: it locates and logs but writes nothing. The val argument is
      /// used only in the log message.
      /// </summary>
      protected CLParameterBase SetParameter(CLElementBase element, string val, Enum parameter)
      {
         if (element == null)
         {
            Logger.DebugFormat("{0}({1}): Null element for parameter {2}, ignoring value {3}",
                 "SetParameter()", "", parameter, val);
            return null;
         }
         var p = element.ParameterList[parameter];
         if (p == null)
         {
            Logger.DebugFormat("{0}({1}): Element has no parameter {2}, ignoring value  {3}",
                 "SetParameter()", element.FullName, parameter, val);
            return null;
         }
         Logger.DebugFormat("{0}({1}): Setting Parameter {2} to value {3}",
              "SetParameter()", element.FullName, parameter, val);
         return p;
      }
      protected void SetParameterString(string val, Enum parameter)
      {
         SetParameterString(_Element, val, parameter);
      }
      /// <summary>
      /// Stores the string as given through SetOPCValue, without any lookup translation.
      /// </summary>
      protected void SetParameterString(CLElementBase element, string val, Enum parameter)
      {
         var p = SetParameter(element, val, parameter);
         if (p == null) return;
         p.SetOPCValue(null, val);
      }

      protected void SetParameterUIString(string val, Enum parameter)
      {
         SetParameterUIString(_Element, val, parameter);
      }
      /// <summary>
      /// For a lookup parameter, the UI text is matched against the list. If a base item is found
      /// and the UI item for that text is the free-entry item, the text itself is stored. If a base
      /// item is found otherwise, that item's OPCValue is stored. If no base item is found, the
      /// text is stored as is.
      /// </summary>
      protected void SetParameterUIString(CLElementBase element, string val, Enum parameter)
      {
         var p = SetParameter(element, val, parameter);
         if (p == null) return;
         if (p is CLLookupParameter)
         {// if we have item in lookuplist of that name
            var cllp = p as CLLookupParameter;
            var list = cllp.LookupList;
            var item = list.GetBaseItem(val, "UserInterface");
            var ufeitem = list.GetItem(null, "FreeEntryItem");
            var listItem = list.GetItem(val, "UserInterface");

            if (item != null)
            { // if we're ufe default
               if (listItem == ufeitem)
               {
                  p.SetOPCValue(null, val);
               }
               else
               {
                  p.SetOPCValue(null, item.OPCValue);
               }
            }
            else
            {
               p.SetOPCValue(null, val);
            }
         }
         else p.SetOPCValue(null, val);
      }

      protected void SetParameterBool(bool val, Enum parameter)
      {
         SetParameterBool(_Element, val, parameter);
      }
      /// <summary>
      /// Works only on lookup parameters. It looks up "True" or "False" in the LogicalValue column
      /// and stores that item's ItemID. Nothing is written if there is no match or the parameter
      /// isn't a lookup parameter.
      /// </summary>
      protected void SetParameterBool(CLElementBase element, bool val, Enum parameter)
      {
         var p = SetParameter(element, val.ToString(), parameter) as CLLookupParameter;
         if (p == null) return;
         var b = p.LookupList.GetBaseItem(val.ToString(), "LogicalValue");
         if (b != null)
         {
            p.SetOPCValue(null, b.ItemID);
         }
      }

      protected void SetParameterInt(int val, Enum parameter)
      {
         SetParameterInt(_Element, val, parameter);
      }
      /// <summary>
      /// Stores val.ToString() as the OPC value.
      /// </summary>
      protected void SetParameterInt(CLElementBase element, int val, Enum parameter)
      {
         var p = SetParameter(element, val.ToString(), parameter);
         if (p == null) return;
         p.SetOPCValue(null, val.ToString());
      }

      protected void SetParameterDouble(double val, Enum parameter)
      {
         SetParameterDouble(_Element, val, parameter);
      }
      /// <summary>
      /// Stores the value in invariant culture, so 0.5 becomes "0.5" regardless of the machine's
      /// locale.
      /// </summary>
      protected void SetParameterDouble(CLElementBase element, double val, Enum parameter)
      {
         var p = SetParameter(element, val.ToString(CultureInfo.InvariantCulture), parameter);
         if (p == null) return;
         p.SetOPCValue(null, val.ToString(CultureInfo.InvariantCulture));
      }

      protected void SetParameterFreq(double val, Enum parameter)
      {
         SetParameterFreq(_Element, val, parameter);
      }
      protected void SetParameterFreq(CLElementBase element, double val, Enum parameter)
      {
         var p = SetParameter(element, val.ToString(CultureInfo.InvariantCulture), parameter) as CLLookupParameter;
         if (p == null) return;
         foreach (var item in p.LookupList.LookupItems)
         {
            var hz = Convert.ToDouble(item.ItemID, System.Globalization.CultureInfo.InvariantCulture);
            if (val == hz)
            {
               p.SetOPCValue(null, item.OPCValue);
               break;
            }
         }
      }
      
      /// <summary>
      /// Matches the unit string exactly and case-sensitively. For example, "mV/mil" returns
      /// 2.54E-2, and any unlisted unit returns 1000.0.
      /// </summary>
      protected double GetSIUnitScaling(string unit)
      {
         switch (unit)
         {
            case "mV/um": return 1.0E-3;
            case "mV/mm": return 1.0;
            case "mV/mil": return 2.54E-2;
            case "mV/in": return 25.4;
            case "mV/mm/s": return 1.0;
            case "mV/in/s": return 25.4;
            case "mV/m/s2": return 1000.0;
            case "mV/g": return 9.81 * 1000.0;
            case "mV/mV": return 1.0;
            default: return 1000.0;
         }
      }

      /// <summary>
      /// Returns the multiplier for a UI unit string. For example, "mm" gives 1000.0 and "mils"
      /// gives 1/2.54E-5, about 39370.08. Unlisted units, including "mV", give 1.0.
      /// </summary>
      protected double GetUIUnitScaling(string unit)
      {
         switch (unit)
         {
            case "um": return 1000000.0;
            case "mm": return 1000.0;
            case "mils": return 1.0 / 2.54E-5;
            case "in": return 100.0 / 2.54;
            case "mm/s": return 1000.0;
            case "in/s": return 100.0 / 2.54;
            case "m/s2": return 1.0;
            case "g": return 1.0 / 9.81;
            case "rpm": return 60.0;
            case "cpm": return 60.0;
            case "Hz": return 1.0;
            default: return 1.0;
         }
      }
   }
}
