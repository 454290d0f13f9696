// Stand-in for the COM interop of the Windows performance logs and alerts library (pla.dll),
// which exists only on Windows. Only the members the control panel calls. A data collector set is
// read from its definition file <CommonApplicationData>/PlaLibrary/<set name>.xml, written in the
// element names of the set's XML in Windows:
//   <DataCollectorSet><RootPath>..</RootPath>
//     <PerformanceCounterDataCollector><FileName>..</FileName></PerformanceCounterDataCollector>
//     <DataManager><ReportFileName>report.html</ReportFileName></DataManager></DataCollectorSet>
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace PlaLibrary
{
  public interface IDataCollector
  {
    string FileName { get; set; }
  }

  public interface IPerformanceCounterDataCollector : IDataCollector
  {
  }

  public interface IDataCollectorCollection
  {
    int Count { get; }
    IDataCollector this[object index] { get; }
  }

  public interface IDataManager
  {
    string ReportFileName { get; set; }
  }

  public interface IDataCollectorSet
  {
    IDataCollectorCollection DataCollectors { get; }
    IDataManager DataManager { get; }
    string RootPath { get; set; }
    void Query(string name, string server);
  }

  public class DataCollectorSetClass : IDataCollectorSet
  {
    /// <summary>PLA_E_NO_SUCH_DCS ("the data collector set was not found").</summary>
    private const int PLA_E_NO_SUCH_DCS = unchecked((int)0x80300002);

    private readonly DataCollectorCollection collectors = new DataCollectorCollection();
    private readonly DataManager dataManager = new DataManager();

    public IDataCollectorCollection DataCollectors { get { return collectors; } }
    public IDataManager DataManager { get { return dataManager; } }
    public string RootPath { get; set; } = string.Empty;

    /// <summary>Folder of the set definitions.</summary>
    public static string StorePath
    {
      get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PlaLibrary"); }
    }

    public void Query(string name, string server)
    {
      string file = Path.Combine(StorePath, name + ".xml");
      if(!File.Exists(file))
        throw new COMException("The data collector set '" + name + "' was not found.", PLA_E_NO_SUCH_DCS);

      var doc = new XmlDocument();
      doc.Load(file);
      XmlElement root = doc.DocumentElement;
      RootPath = root["RootPath"]?.InnerText ?? string.Empty;
      dataManager.ReportFileName = root["DataManager"]?["ReportFileName"]?.InnerText ?? "report.html";
      collectors.Items.Clear();
      foreach(XmlElement pc in root.GetElementsByTagName("PerformanceCounterDataCollector"))
        collectors.Items.Add(new PerformanceCounterDataCollector { FileName = pc["FileName"]?.InnerText ?? string.Empty });
    }
  }

  internal class PerformanceCounterDataCollector : IPerformanceCounterDataCollector
  {
    public string FileName { get; set; }
  }

  internal class DataManager : IDataManager
  {
    public string ReportFileName { get; set; }
  }

  internal class DataCollectorCollection : IDataCollectorCollection
  {
    internal readonly List<IDataCollector> Items = new List<IDataCollector>();

    public int Count { get { return Items.Count; } }

    public IDataCollector this[object index] { get { return Items[Convert.ToInt32(index)]; } }
  }
}
