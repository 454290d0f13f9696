/*
 * All Modbus settings for one element as display text, one set each for RS232 and RS485, plus the
 * register range and its registers. Registers are added by mutating ModbusRegisters in place,
 * since the list has no setter.
 */
using System.Collections.Generic;

namespace NorsaVex.Compass.Setup.C6k_SetupReport
{
    public class RptModbusDetails
    {
        #region public
        public string Name { get; set; }
        public string VC6000Name { get; set; }
        public string RS232Address { get; set; }
        
        public string RS232Baudrate { get; set; }
        public string RS232DataFormat { get; set; }
        
        public string RS232NumberFormat { get; set; }
        public string RS485Address { get; set; }
        public string RS485Baudrate { get; set; }
        public string RS485DataFormat { get; set; }
        public string RS485NumberFormat { get; set; }

        public string StartRegister { get; set; }
        public string EndRegister { get; set; }

        /// <summary>
        /// Returns the live list rather than a copy, so changes made through it show in the report
        /// directly.
        /// </summary>
        public List<RptModbusRegister> ModbusRegisters
        {
            get { return modbusRegisters; }
        }
        #endregion

        #region private
        List<RptModbusRegister> modbusRegisters = new List<RptModbusRegister>();
        #endregion
    }
}
