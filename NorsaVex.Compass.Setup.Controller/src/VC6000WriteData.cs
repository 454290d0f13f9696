/*
 * Holds what is sent to one device slot: the device, whose key the file converter uses; optional
 * parameters, Modbus configuration and metadata; and the password Login uses.
 */
namespace NorsaVex.Compass.Setup.Controller
{
    using NorsaVex.Common.VC6000ComLib.VC6000Data;

    public class VC6000WriteData
    {
        public bool ContainsValues
        {
            get
            {
                // True when at least one payload is non-null and non-empty. If ModbusConfiguration
                // is set, its Configuration must be non-null for the length check.
                return ((this.Parameters != null) && (this.Parameters.Count > 0)) || ((this.ModbusConfiguration != null) && (this.ModbusConfiguration.Configuration.Length != 0)) || ((this.MetaEntries != null) && (this.MetaEntries.Count > 0));
            }
        }

        public VC6000Device Device { get; set; }

        public VC6000Params Parameters { get; set; }

        public VC6000ModbusConfiguration ModbusConfiguration { get; set; }

        public VC6000MetaEntries MetaEntries { get; set; }

        public string Password { get; set; }
    }
}
