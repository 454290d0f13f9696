/*
 * Stores packet files in a hashtable under a key that joins the application id and rackbench with
 * "@", so "A" and "R1" become "A@R1". Adding under an existing pair replaces the earlier file, and
 * looking up an unknown pair returns null.
 */
using System.Collections;
using System.Xml.Serialization;



namespace NorsaVex.Compass.Setup.DataModel.PacketFiles
{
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
        return _PacketFiles[listKey] as CLPacketFile;
      }
    }
    public CLPacketFile AddPacketFile(string applicationID, string rackbench, CLPacketFile list)
    {
      string listKey = createListKey(applicationID, rackbench);
      _PacketFiles[listKey] = list;
      return _PacketFiles[listKey] as CLPacketFile;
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
