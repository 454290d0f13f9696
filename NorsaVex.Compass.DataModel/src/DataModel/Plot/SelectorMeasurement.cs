using System;
using System.Runtime.Serialization;

using NorsaVex.Compass.CommonDataModel;
using NorsaVex.Compass.DataCollector;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.DataModel.Plot
{
  /// <summary>
  /// Specific implementation where we will need updates is the treeview.
  /// </summary>
  [Serializable]
  public class SelectorMeasurement : ISerializable
  {
    /// <summary>
    /// Key of the plotted node. Every cache key and provider this class creates is derived from it,
    /// so it has to be set before they are built.
    /// </summary>
    private NodeKey plotKey;
    private CacheKey cacheKey;
    private ITreeElement measurement;
    private ParentMachineProvider parentMachineProvider;
    private ITreeElement parentMachine;
    private ViewObjectTreeElementProvider provider;
    private PhysicalsProvider unitsProvider;

    /// <summary>
    /// Resolved lazily. A null value triggers a fresh lookup, which may finish later and raise
    /// ParentMachineUpdated once it does.
    /// </summary>
    public ITreeElement ParentMachine
    {
      get
      {
        if(parentMachine==null)
        {
          InitializeMachineNodeKey();
        }
        return parentMachine;
      }
    }

    /// <summary>
    /// The SelectorMeasurement is subscribed for the
    /// physical change. And it notify the status when this happen.
    /// </summary>
    /// <param name="element"></param>
    public SelectorMeasurement(ITreeElement element)
    {
      // The fields are still null at this point, so this call does nothing. The fresh instance
      // starts with no subscriptions.
      CleanUp();
      provider = new ViewObjectTreeElementProvider(element);
      provider.Register(new EventHandler(meas_loaded));
      // When the provider has already loaded, the handler just registered will not fire by itself.
      // Pushing the event makes subscribers hear about the load anyway.
      if (provider.IsLoaded)
      {
        provider.PushEvent();
      }
      unitsProvider = new PhysicalsProvider(element);
      unitsProvider.Register(new EventHandler(units_loaded));
      plotKey = element.PlotKey;
      measurement = element;
      cacheKey = new CacheKey(typeof(MeasurementPhysicalsEx), plotKey.ToString());
      // Units not yet cached trigger a request for every physicals entry on that server, and
      // units_loaded then fires once they arrive. Already cached units are pushed at once instead.
      if (!unitsProvider.IsLoaded)
      {
        PhysicalsProvider.PushAll(plotKey.Server);
      }
      else
      {
        unitsProvider.PushEvent();
      }
      // Keeps Changed in sync with later changes to the physicals cached under this plot key.
      DataCollector.DataCollector.DataCache.Subscribe(cacheKey, OnPhisicalItemChanged);
      InitializeMachineNodeKey();
    }

    /// <summary>
    /// Deserialize.
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    protected SelectorMeasurement(SerializationInfo info, StreamingContext context)
    {
      CleanUp();
      // A measurement is stored only if it was loaded at save time, so null here is normal. The
      // node key is then the fallback.
      measurement = (ITreeElement)info.GetValue("measurement", typeof(ITreeElement));
      if (measurement == null)
      {
        try
        {
          NodeKey nk = (NodeKey)info.GetValue("nodeKey",typeof(NodeKey));
          if (nk == null)
          {
            // Returning early leaves provider, unitsProvider and cacheKey null. IsLoaded then
            // stays false, and Measurement returns null.
            return;
          }
          plotKey = nk;
          cacheKey = new CacheKey(typeof(MeasurementPhysicalsEx), plotKey.ToString());
        }
        catch (SerializationException)
        {
          return;
        }
      }
      else
      {
        plotKey = measurement.PlotKey;
        cacheKey = new CacheKey(typeof(MeasurementPhysicalsEx), plotKey.ToString());

      }
      // Built from the key string rather than the element, because the element may not have been
      // saved.
      provider = new ViewObjectTreeElementProvider(plotKey.ToString());
      if (!provider.IsLoaded)
      {
        provider.Register(new EventHandler(meas_loaded));
      }
      else
      {
        provider.PushEvent();
      }
      unitsProvider = new PhysicalsProvider(plotKey);
      if (!unitsProvider.IsLoaded)
      {
        unitsProvider.Register(new EventHandler(units_loaded));
        PhysicalsProvider.PushAll(plotKey.Server);
      }
      else
      {
        unitsProvider.PushEvent();
      }
      DataCollector.DataCollector.DataCache.Subscribe(cacheKey, OnPhisicalItemChanged);
    }

    /// <summary>
    /// This property gives you a measurement of the node.
    /// </summary>
    public ITreeElement Measurement
    {
      get
      {
        // Until both providers have loaded, this returns the element given at construction, or the
        // deserialized one, which can be null.
        if (!IsLoaded)
        {
          return measurement;
        }
        return provider.element;
      }
    }

    /// <summary>
    /// Returns the loaded state of the measurement. Loaded means
    /// that it has model, physical units and the title of the node.
    /// </summary>
    public bool IsLoaded
    {
      get
      {
        return provider != null && provider.IsLoaded &&
            unitsProvider != null && unitsProvider.IsLoaded;
      }
    }

    public bool IsTimeArrayData
    {
      get
      {
        // True only for measurement types that carry an array over time, such as DUT, profile, a
        // valid spectrum, or segment data.
        return (IsLoaded) && (Measurement.Id.Measurement != null) && (Measurement.Id.Measurement.Type.IsDut || Measurement.Id.Measurement.Type.IsProfile ||
          Measurement.Id.Measurement.Type.IsValidSpectrum || Measurement.Id.Measurement.Type.IsSegData);
      }
    }

    /// <summary>
    /// true if true rpm or calculated, otherwise false, true if rpm
    /// measurement.
    /// </summary>
    /// <returns></returns>
    public bool IsRpmMeasurement()
    {
      return IsRpmMeasurement(Measurement, unitsProvider);
    }

    /// <summary>
    /// A new PhysicalsProvider is made for the element but never pushed, so a calculated RPM counts
    /// only if its units are already loaded.
    /// </summary>
    public bool IsRpmMeasurement(ITreeElement element)
    {
      PhysicalsProvider physProv = new PhysicalsProvider(element);
      return IsRpmMeasurement(element, physProv);
    }

    private static bool IsRpmMeasurement(ITreeElement element,
      PhysicalsProvider physicals)
    {
      // Missing id, measurement or physicals count as "not RPM" rather than throwing an exception.
      if (element.Id == null || element.Id.Measurement == null
        || physicals.Physicals == null)
      {
        return false;
      }
      //there is a difference between id.Measurement.Type.IsRpm and phys.IsCalculatedRpm
      //id.Measurement.Type.IsRpm reports true if the type is "true RPM" given by the types
      //template.  But we need "true or calculated RPM".
      if (element.Id.Measurement.Type.IsRpm
      || (physicals.IsLoaded && physicals.Physicals.IsCalculatedRpm))
      {
        return true;
      }
      return false;
    }

    public string TextID
    {
      get
      {
        // An empty string until both the measurement and its units are loaded.
        if (!IsLoaded)
        {
          return "";
        }
        if (Measurement.Type == NodeType.TreeViewTemplate)
        {
          return Measurement.Id.NodeName + "   " + Measurement.Id.Measurement.Type.ToString();
        }
        else if (Measurement.Id.MachineStateName.ToString().Length > 0)
        {
          return Measurement.Id.NodeName + "   " + Measurement.Id.MachineStateName.ToString() + "   " + Measurement.NameInTree;
        }
        else
        {
          return Measurement.Id.NodeName + "   " + Measurement.NameInTree;
        }
      }
    }


    /// <summary>
    /// The units.
    /// </summary>
    public MeasurementPhysicalsEx Units
    {
      get
      {
        return unitsProvider.Physicals;
      }
    }

    /// <summary>
    /// Cleans the measurement.
    /// </summary>
    public void CleanUp()
    {
      // Safe to call on a partly built instance, since each resource is released only if it
      // exists.
      if (cacheKey != null)
      {
        DataCollector.DataCollector.DataCache.Unsubscribe(cacheKey, OnPhisicalItemChanged);
      }
      if (provider != null)
      {
        provider.Unregister();
      }
      if (unitsProvider != null)
      {
        unitsProvider.Unregister();
      }
    }

    /// <summary>
    /// This function updates the measurement if its not possible in the
    /// first take.
    /// </summary>
    public void Update()
    {
      // Unsubscribing first prevents the same handler from being subscribed twice.
      DataCollector.DataCollector.DataCache.Unsubscribe(cacheKey, OnPhisicalItemChanged);
      DataCollector.DataCollector.DataCache.Subscribe(cacheKey, OnPhisicalItemChanged);
      TreeElementProvider.Update(new CacheKey(typeof(ITreeElement), plotKey.ToString()));
      if (provider != null)
      {
        // The handlers are registered again so that completion of the refresh requested above
        // reaches notify.
        provider.Register(new EventHandler(meas_loaded));
      }
      if (unitsProvider != null)
      {
        unitsProvider.Register(new EventHandler(units_loaded));
      }
    }

    #region ISerializable Members

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      ITreeElement m = null;
      if (provider != null && provider.IsLoaded)
      {
        m = provider.element;
      }
      // Only a loaded element is stored. The node key is always written so the element can be
      // rebuilt from it later.
      info.AddValue("measurement", m);
      info.AddValue("nodeKey", plotKey != null ? plotKey : null);
    }

    #endregion

    /// <summary>
    /// Its fine and knows if the units changed.
    /// </summary>
    /// <param name="cachekey"></param>
    void OnPhisicalItemChanged(CacheKey cachekey)
    {
      notify();
    }

    /// <summary>
    /// This is really a precondition status. But we cannot check this.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void meas_loaded(object sender, EventArgs e)
    {
      notify();
    }

    /// <summary>
    /// Units is loaded.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void units_loaded(object sender, EventArgs e)
    {
      notify();
    }

    /// <summary>
    /// Notify, if we are loaded. If object is changed.
    /// </summary>
    void notify()
    {
      // Changed is raised only when fully loaded, so subscribers never see a half-loaded
      // measurement.
      if (IsLoaded && Changed != null)
      {
        Changed(this, new EventArgs());
      }
    }

    /// <summary>
    /// The status of this selector measurement has changed.
    /// Or its fully loaded.
    /// </summary>
    public event EventHandler Changed;

    /// <summary>
    /// Register parent updates from parentMachineProvider.
    /// </summary>
    /// <param name="handler"></param>
    public void RegisterParentMachineUpdated(EventHandler handler)
    {
      this.ParentMachineUpdated += handler;
    }

    /// <summary>
    /// Unregister of parent updates
    /// </summary>
    public void UnregisterParentMachineUpdated()
    {
      // Clears every subscriber, not just one.
      this.ParentMachineUpdated = null;
    }

    private event EventHandler ParentMachineUpdated;

    private void InitializeMachineNodeKey()
    {
      if (Measurement == null)
        return;

      if (parentMachineProvider != null)
          parentMachineProvider.Unregister();

      parentMachineProvider = new ParentMachineProvider(Measurement);
      if (parentMachineProvider.IsLoaded)
      {
        ITreeElement tempParentMachine = parentMachineProvider.GetParentMachine();
        if (tempParentMachine != null)
        {
          parentMachine = tempParentMachine;
          return;
        }
      }
      // The parent is still unknown, so the code waits for the ancestors to load and forces a
      // reload.
      parentMachineProvider.Register(new EventHandler(OnAnchestorsLoaded));
      parentMachineProvider.ForceUpdate();
    }

    private void OnAnchestorsLoaded(object sender, EventArgs e)
    {
      if (parentMachineProvider != null)
      {
        parentMachineProvider.Unregister();
        parentMachine = parentMachineProvider.GetParentMachine();
      }
      OnParentMachineUpdated();
    }

    private void OnParentMachineUpdated()
    {
      if (ParentMachineUpdated != null)
      {
        ParentMachineUpdated(this, EventArgs.Empty);
      }
    }
  }
}
