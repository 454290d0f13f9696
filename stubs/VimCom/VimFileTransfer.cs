// Stand-in for NorsaVex.Common.VimCom: the VIM device's setup file transfer, which cannot be had (no device).
// No VIM answers this stand-in: a read or write gets no answer document (null, which the VIM connector reports
// as no connection); activating throws the IOException a missing device gives.
using System.IO;

namespace NorsaVex.Common.VimCom
{
    /// <summary>Setup transfer to and from the VIM at one address.</summary>
    public class VimFileTransfer
    {
        private readonly string m_Address;

        public VimFileTransfer(string address)
        {
            m_Address = address;
        }

        /// <summary>Writes a setup document; returns the device's answer document (null: no device answered).</summary>
        public MemoryStream WriteSetup(MemoryStream setup)
        {
            return null;
        }

        /// <summary>Starts activating the written setup.</summary>
        public void BeginActivateSetup()
        {
            throw new IOException("No VIM device at " + m_Address);
        }

        /// <summary>Reads the setup the device runs (null: no device answered).</summary>
        public MemoryStream GetActivatedSetup()
        {
            return null;
        }
    }
}
