using System.Collections;
using System.Xml.Serialization;



namespace NorsaVex.Compass.Setup.DataModel.PacketFiles
{
	/// <summary>
	/// Packet files keyed by application and rack, for example "VI-6080@R1". An id that contains
	/// "@" can collide with another pair.
	/// </summary>
	public class CLPacketFileList
	{
    protected Hashtable _PacketFiles = new Hashtable();
    
    public CLPacketFileList()
    {
    }

    public CLPacketFile this[string applicationID, string rackbench]
    {
      get 
      {
        string listKey = createListKey(applicationID, rackbench);
        CLPacketFile packetfile = _PacketFiles[listKey] as CLPacketFile;
        return packetfile;
      }
    }
    /// <summary>
    /// A pair that is already present is replaced; the stored object is returned.
    /// </summary>
    public CLPacketFile AddPacketFile(string applicationID, string rackbench, CLPacketFile list)
    {
      string listKey = createListKey(applicationID, rackbench);
      _PacketFiles[listKey] = list;
      CLPacketFile packetfile = _PacketFiles[listKey] as CLPacketFile;
      return packetfile;
    }
    public void Clear()
    {
      _PacketFiles.Clear();
    }

    private string createListKey(string applicationID, string rackbench)
    {
      return applicationID + "@" + rackbench;
    }
  }
}
