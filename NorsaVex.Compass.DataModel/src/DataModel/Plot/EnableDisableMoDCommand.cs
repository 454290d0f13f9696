/*
 * Decides whether measurement on demand can be enabled for a set of tree elements and reports each
 * decision through MoDButtonStatusChanged. It builds one MoDAvailibilityHandler per element,
 * matched by the PlotKey string, with EnableDisableMeasurementOnDemand as its callback. That
 * method ORs together, over all handlers, each handler's availability combined with
 * MeasurementValidForMoD for its element. The constructor, AddMeasurement and RemoveMeasurement
 * each end with that recomputation, and Dispose unhooks and disposes every handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorsaVex.Compass.DataModel.Plot
{
  public class EnableDisableMoDCommand : IDisposable
  {
    List<MoDAvailibilityHandler> availHandlers; 

    public event MoDAvailibilityChanged MoDButtonStatusChanged;

    public EnableDisableMoDCommand(List<ITreeElement> elements, MoDAvailibilityChanged changed)
    {
      // Subscribed before the first recomputation so the caller receives the initial state.
      MoDButtonStatusChanged += changed;
      availHandlers = new List<MoDAvailibilityHandler>();
      foreach (ITreeElement ele in elements)
      {
        availHandlers.Add(new MoDAvailibilityHandler(ele,EnableDisableMeasurementOnDemand));
      }
      EnableDisableMeasurementOnDemand(this, new MoDEventArgs(false));
    }

    public void AddMeasurement(object sender, ShowMeasurementChangedEventArgs e)
    {
      // Stays true only when no handler already has the element's PlotKey string, so duplicates
      // are not added; an empty list always adds. The status is recomputed either way.
      bool dontadd = true;
      foreach (MoDAvailibilityHandler ava in availHandlers)
      {
        dontadd &= (ava.Element.PlotKey).ToString() != (e.Element.PlotKey).ToString();
      }
      if(dontadd)
        availHandlers.Add(new MoDAvailibilityHandler(e.Element, EnableDisableMeasurementOnDemand));
      EnableDisableMeasurementOnDemand(null, new MoDEventArgs(false));
    }

    public void RemoveMeasurement(object sender, ShowMeasurementChangedEventArgs e)
    {
      // Only the first matching handler is removed; when none matches, the method returns without
      // raising the event.
      int remove_idx = -1;
      for (int i = 0; i < availHandlers.Count; i++)
      {
        if (availHandlers[i].Element.PlotKey.ToString() == e.Element.PlotKey.ToString())
        {
          remove_idx = i;
          break;
        }
      }
      if (remove_idx == -1)
        return;
      availHandlers[remove_idx].ModAvailabilityChanged -= EnableDisableMeasurementOnDemand;
      availHandlers.RemoveAt(remove_idx);
      EnableDisableMeasurementOnDemand(null, new MoDEventArgs(false));
    }

    /// <summary>
    /// Method runs in a thread!
    /// OnMoDButtonStatus Changed creates UI Changes!
    /// </summary>
    /// <param name="ele"></param>
    /// <returns></returns>
    public bool MeasurementReadyForSubmit(ITreeElement ele)
    {
      MoDAvailibilityHandler elemh = availHandlers.Where((ava) => { return ava.Element.PlotKey.ToString() == ele.PlotKey.ToString(); })
              .FirstOrDefault();
      // Returns false when no handler matches the element's PlotKey, even if the element itself is
      // valid.
      return elemh != null  
            && MoDAvailibilityHandler.MeasurementValidForMoD(ele)
            && elemh.GetAvailibilityStatus();
    }

    /// <summary>
    /// Full featured eventhandler to calculate mod availibility.
    /// </summary>
    /// <param name="sender">Sender of the event, might be null</param>
    /// <param name="e">Trivial Eventarguments, not in use</param>
    protected void EnableDisableMeasurementOnDemand(object sender, MoDEventArgs e)
    {
      bool enable = false;
      foreach (MoDAvailibilityHandler ava in availHandlers)
      {
        // An empty list yields false; once one handler qualifies, short-circuiting skips querying
        // the rest.
        enable = enable || (ava.GetAvailibilityStatus() && MoDAvailibilityHandler.MeasurementValidForMoD( ava.Element ));
      }
      OnMoDButtonStatusChanged(new MoDEventArgs(enable));
    }

    private void OnMoDButtonStatusChanged(MoDEventArgs e) 
    {
      if (MoDButtonStatusChanged != null)
      {
        MoDButtonStatusChanged(this,e);
      }
    }

    #region IDisposable Members

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      foreach (MoDAvailibilityHandler ave in availHandlers)
      {
        ave.ModAvailabilityChanged -= EnableDisableMeasurementOnDemand;
        ave.Dispose();
      }
    }

    ~EnableDisableMoDCommand()
    {
      this.Dispose(false);
    }
    #endregion
  }

  /// <summary>
  /// Carries the element added to or removed from a plot; the handlers above match it by PlotKey
  /// string.
  /// </summary>
  public class ShowMeasurementChangedEventArgs : EventArgs
  {
    public ITreeElement Element { get; private set; }

    public ShowMeasurementChangedEventArgs(ITreeElement element)
    {
      this.Element = element;
    }
  }
}
