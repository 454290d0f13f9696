using System;
using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.DataCollector.DataCollector.SetupHelpers
{
  /// <summary>
  /// This interface declares methods that a control or object must implement
  /// in order to be able to update those UI-elements with their information from
  /// the setup tree.
  /// </summary>
  public interface ISetupChangedHandler
  {
    event EventHandler Changed;
    void OnSetupVersionChanged(NodeKey smmkey, int version);
    /// <summary>
    /// The machine state arrives as a plain int, with its time supplied by the caller.
    /// </summary>
    void OnMachineStateChanged(NodeKey smmkey, int machineState, DateTime time);
    void OnMachineStateNameChanged(NodeKey smmkey);

    #region IServiceProvider Member
    SetupData Plant { get; }
    /// <summary>
    /// These collections are untyped Hashtables, so callers must cast keys and values themselves.
    /// </summary>
    Hashtable AllStuff { get; }
    Hashtable Racks { get; }
    Hashtable OpcServers { get; }
    Hashtable Modules { get; }
    Hashtable PrimaryMeasurements { get; }
    Hashtable Machines { get; }
    bool PlantIsClosing { get; set; }
    #endregion

    #region ISetupChangedHandler Member
    /// <summary>
    /// One call carries a whole batch of changed elements sharing a single change type.
    /// </summary>
    void SetupChanged(ICommonTreeElement[] list, GlobalEnum.SetupChangeType cType);
    void UpdateNode(ICommonTreeElement ele);
    void Refresh(NodeKey key);
    void UpdateFrame(NodeKey key);
    bool IsClean(string key);
    bool IsPseudo(string key);
    NodeKey GetSmmKeyFromPseudo(string key);
    List<NodeKey> ChangeDatabaseName(string olddb, string newdb);

    #endregion
  }
}
