// Stand-in for NorsaVex.Compass.Setup.ModbusEditorCtrl: the SMM Modbus editor control and its transfers to the
// Modbus gateway device, which cannot be had. No gateway answers this stand-in.
using System.Windows.Forms;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.ModbusEditorCtrl
{
    /// <summary>Modbus configuration editor of one SMM.</summary>
    public class ModbusEditor : UserControl
    {
        private readonly CLSMM m_SMM;
        private readonly bool m_Editable;

        public ModbusEditor(CLSMM smm, bool editable)
        {
            m_SMM = smm;
            m_Editable = editable;
        }

        /// <summary>Re-reads the configuration shown from the SMM's parameters.</summary>
        public void Reload() { }

        /// <summary>True when the gateway at ipAddress answers.</summary>
        public bool TestConnection(string ipAddress) { return false; }

        /// <summary>Reads the gateway's configuration into the model; true when the address is invalid.</summary>
        public bool DownloadConfiguration(string ipAddress, uint slot, string equipmentId) { return true; }

        public EParameterErrors CompareConfiguration(string ipAddress, uint slot, string equipmentId) { return EParameterErrors.NoModbusEnvironment; }

        public EParameterErrors UploadConfiguration(string ipAddress, uint slot) { return EParameterErrors.NoModbusEnvironment; }

        public EParameterErrors GetModbusConfigurationFile(string ipAddress, uint slot, ref byte[] configuration) { return EParameterErrors.NoModbusEnvironment; }
    }
}
