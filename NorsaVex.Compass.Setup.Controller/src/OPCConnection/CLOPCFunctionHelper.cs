/*
 * Looks up OPC connection details for an element of the setup tree and turns raw device values
 * into text. Each lookup checks the element itself first and then walks up its Owner chain, so the
 * nearest matching ancestor wins. When the chain ends without a match, the lookup returns null.
 */
using System;
using NorsaVex.Compass.Setup.DataModel;
using log4net;
using Opc.Da;
using NorsaVex.Common.OPCClient6000;

namespace NorsaVex.Compass.Setup.Controller.OPCConnection
{
    public class CLOPCFunctionHelper
    {
        private static readonly ILog _log = LogManager.GetLogger("OPCConnection");

        public const string PASSWORD = "1000";

        #region general functions

        public static string GetOPCServerAddress(CLElementBase element)
        {
            // Recurses through Owner until an OPC server element is found; a top element with no
            // owner ends the search with null.
            if (element is CLOPCServer)
                return (element as CLOPCServer).OPCServer;
            else if (element.Owner != null)
                return GetOPCServerAddress(element.Owner as CLElementBase);
            else
                return null;
        }

        public static string GetDeviceEquipmentId(CLElementBase element)
        {

            // A CLVC6000 and a CLModule both hold an equipment id, and whichever comes first on
            // the way up is used.
            if (element is CLVC6000)
                return (element as CLVC6000).EquipmentId;
            else if (element is CLModule)
                return (element as CLModule).EquipmentId;
            else if (element.Owner != null)
                return GetDeviceEquipmentId(element.Owner as CLElementBase);
            else
                return null;
        }

        public static string GetDeviceApplicationID(CLElementBase element)
        {
            if (element is CLSMM)
            {
                return (element as CLSMM).ApplicationId;
            }
            else if (element is CLVC6000)
            {
                CLVC6000 vc6000 = element as CLVC6000;
                // A CLVC6000 keeps its application id as a parameter, not a property. A missing
                // parameter or an empty value gives null rather than an empty string.
                CLParameterBase pb = vc6000.ParameterList[EVC6000ParameterNames.ApplicationID];
                if (pb == null || pb.Val == null || pb.Val.Length == 0)
                    return null;

                return pb.GetOPCValue();
            }
            else if (element.Owner != null)
            {
                return GetDeviceApplicationID(element.Owner as CLElementBase);
            }
            else
            {
                return null;
            }
        }

        public static CLElementBase GetParentDevice(CLElementBase elem)
        {
            // Unlike the other lookups, a null element returns null here. Only CLSMM and CLVC6000
            // count as devices, so modules are passed over.
            if (elem == null)
                return null;

            if (elem is CLSMM || elem is CLVC6000)
                return elem;

            return GetParentDevice(elem.Owner as CLElementBase);
        }

        public static string ConvertFromDevice(OPCItem6000 pItem)
        {
            string str = string.Empty;
            // A null read value gives an empty string. Doubles use the neutral number format, and
            // a byte array becomes one char per byte, so {0x41, 0x42} turns into "AB".
            if (pItem.ReadValue != null)
            {
                if (pItem.DataType == typeof(double))
                {
                    str = CLNumberFormatter.ToNeutralString((double)pItem.ReadValue);
                }
                else if (pItem.DataType == typeof(byte[]))
                {
                    byte[] ba = (byte[])pItem.ReadValue;
                    string s = string.Empty;
                    if (ba != null && ba.Length > 0)
                    {
                        foreach (byte b in ba)
                            s = s + Convert.ToChar(b);
                    }
                    str = s;
                }
                else
                {
                    str = pItem.ReadValue.ToString();
                }
            }
            return str;
        }

        #endregion

    } 
}
