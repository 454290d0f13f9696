/*
 * Manages reference snapshots for plotted measurements: it loads them through a dialog or from
 * names already stored, saves the current data as new references, and turns them off again. It
 * shares three pieces of state. The plotArray table maps each measurement to its IScalarPlot,
 * whose ShowSnapShot and RefPlot drive drawing. The ShowMeasurement entries in the settings record
 * the flag plus the snapshot file and server name. cashedSnapshots caches the loaded reference per
 * measurement. Persistence goes through static ReferenceSaver calls, with display lists kept per
 * server. Each dialog method follows the same pattern: fill the dialog, show it, persist on OK,
 * rewrite the server lists if the dialog reports changes, and then dispose it.
 */
using System.Windows.Forms;
using System.Collections;
using System.Linq;

using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass.PlotInternals;
using NorsaVex.Compass;


namespace NorsaVex.Compass.Plot
{
	public class SnapshotHandler
	{
        /// <summary>
        /// Keyed by measurement and holding the reference currently shown for it; entries are added
        /// on load and removed on disable.
        /// </summary>
        private Hashtable cashedSnapshots;
        private Hashtable plotArray = null;
        private PlotModel settings;

        /// <summary>
        /// The caller's Hashtable is kept by reference, so plots the caller adds later are visible
        /// here.
        /// </summary>
        public SnapshotHandler(Hashtable plotArray, PlotModel settings)
        {
            this.plotArray = plotArray;
            this.settings = settings;
            this.cashedSnapshots = new Hashtable();
        }

        /// <summary>
        /// The setter replaces the whole cache object rather than merging entries into it.
        /// </summary>
        public Hashtable CashedSnapshot
        {
            get { return cashedSnapshots; }
            set { this.cashedSnapshots = value; }
        }

        /// <summary>
        /// Show a measurement with a reference from snapshot manager.
        /// </summary>
        public void LoadSnapshot(ITreeElement measurement, Displays.Display userDisplay)
        {
            // note that the ReferenceToSave is hijacked for this purpose,
            // it should be dealt with properly and not reused like this!
            LoadReference loadReferenceDialog = new LoadReference();
            // The dialog is filled with the stored display list and flagged as loading; the save
            // paths set this flag to false.
            var referenceDisplayList = ReferenceSaver.LoadDisplayList();
            loadReferenceDialog.ReferenceToSave = referenceDisplayList;
            loadReferenceDialog.IsLoading = true;
            loadReferenceDialog.DoQualifying(userDisplay.OverlayGet(measurement));

            if (loadReferenceDialog.ShowDialog() == DialogResult.OK)
            {
                ReferenceDisplayInfo selectedReference = loadReferenceDialog.GetSelectedReference();
                if (selectedReference != null)
                {
                    // The reference is read by the name and server chosen in the dialog; a null
                    // result means loading failed and leads to the message below.
                    ReferenceSerializable savedReference = ReferenceSaver.LoadReference(selectedReference.Referencename, selectedReference.Server);
                    if (savedReference != null)
                    {
                        // The file and server names stored on the settings are what
                        // LoadBackgroundSnapshot later uses to reload this reference without a
                        // dialog.
                        foreach (ShowMeasurement showMeasurement in settings.ShowMeasurements)
                        {
                            if (showMeasurement.Measurement == measurement)
                            {
                                showMeasurement.ShowSnapShot = true;
                                showMeasurement.SnapShotFileName = selectedReference.Referencename;
                                showMeasurement.SnapShotServerName = selectedReference.Server;
                            }
                        }
                        // Only a measurement that currently has an overlay gets its plot updated
                        // and cached; otherwise only the settings change.
                        if (userDisplay.OverlayGet(measurement) != null)
                        {
                            ((IScalarPlot)this.plotArray[measurement]).ShowSnapShot = true;
                            ((IScalarPlot)this.plotArray[measurement]).RefPlot = savedReference.SavedReference;
                            // Hashtable.Add throws on a duplicate key, so an existing entry is
                            // removed before the new reference is stored.
                            if (!cashedSnapshots.ContainsKey(measurement))
                                cashedSnapshots.Add(measurement, savedReference.SavedReference);
                            else
                            {
                                cashedSnapshots.Remove(measurement);
                                cashedSnapshots.Add(measurement, savedReference.SavedReference);
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show(TextRepository.Instance.GetText("Plot.SnapShotLoadFailed.Text") + " " + selectedReference.Referencename);
                    }
                }
            }

            // if the list was updated while the save dialog was open, we cannot delete entries here
            // we can only add new entries after the ones already there!!!
            if (loadReferenceDialog.ListNeedsUpdate)
            {
                // this is ugly but the best we can do for now...
                var snapshotsByServer = loadReferenceDialog.ReferenceToSave.DisplayList
                    .Cast<ReferenceDisplayInfo>()
                    .GroupBy(item => item.Server, item => item, (key, items) => new { Server = key, Snapshots = items.ToList() });
                // Entries are grouped by server and one display list is written per server. For
                // example, entries on servers A, A and B lead to two SaveDisplayList calls.
                foreach (var serverGroup in snapshotsByServer)
                {
                    var referenceList = new ReferenceDisplayList();
                    referenceList.DisplayList.AddRange(serverGroup.Snapshots);
                    ReferenceSaver.SaveDisplayList(referenceList, serverGroup.Server);
                }
            }
                
            // The dialog is disposed only after its ReferenceToSave and ListNeedsUpdate have been
            // read.
            loadReferenceDialog.Dispose();
        }

        /// <summary>
        /// Show a measurement with a reference from snapshot manager.
        /// </summary>
        public void LoadBackgroundSnapshot(ShowMeasurement measurement)
        {
            // No dialog is shown here; the names come from the ShowMeasurement, as set earlier by
            // LoadSnapshot.
            var savedReference = ReferenceSaver.LoadReference(measurement.SnapShotFileName, measurement.SnapShotServerName);

            if (savedReference != null)
            {
                // Unlike LoadSnapshot, this tests for a plot entry in plotArray rather than for an
                // overlay on a display.
                if (this.plotArray[measurement.Measurement] != null)
                {
                    ((IScalarPlot)this.plotArray[measurement.Measurement]).ShowSnapShot = true;
                    ((IScalarPlot)this.plotArray[measurement.Measurement]).RefPlot = savedReference.SavedReference;
                    // The remove-then-add step avoids the exception Hashtable.Add raises for a key
                    // already present.
                    if (!cashedSnapshots.ContainsKey(measurement.Measurement))
                        cashedSnapshots.Add(measurement.Measurement, savedReference.SavedReference);
                    else
                    {
                        cashedSnapshots.Remove(measurement.Measurement);
                        cashedSnapshots.Add(measurement.Measurement, savedReference.SavedReference);
                    }
                }
            }
            else
            {
                MessageBox.Show(TextRepository.Instance.GetText("Plot.SnapShotLoadFailed.Text") + " " + measurement.SnapShotFileName);
            }
        }

        /// <summary>
        /// Returns the stored reference without touching plots, settings or the cache, or returns
        /// null when loading fails.
        /// </summary>
        public static IScalarReference LoadBackgroundSnapShot(ShowMeasurement measurement)
        {
            var savedReference = ReferenceSaver.LoadReference(measurement.SnapShotFileName, measurement.SnapShotServerName);

            return savedReference == null ? null : savedReference.SavedReference;
        }

        /// <summary>
        /// Save the current data in the snapshot manager. Used for single dut.
        /// </summary>
        public void saveSnapshot(ITreeElement selectedMeasurement, IScalarData data, IYaxis refaxis)
        {
            // Without a reference axis, nothing is saved and no dialog is shown.
            if (refaxis != null)
            {
                // The reference is built from the plot's own data in plotArray, while the data
                // parameter is what gets serialized with it below.
                var newRef = new ScalarRefence(selectedMeasurement, ((IScalarPlot)this.plotArray[selectedMeasurement]).Data, refaxis);

                ReferenceDisplayList savedReferences = ReferenceSaver.LoadDisplayList();
                var newReferenceToSave = new ReferenceDisplayList();
                LoadReference loadReferenceDialog = new LoadReference();

                // The default name uses the number of stored entries; with 3 saved references it
                // is "Unknown-3".
                string unknownName = "Unknown-" + savedReferences.DisplayList.Count;
                ReferenceDisplayInfo refInfo = new ReferenceDisplayInfo(unknownName, newRef);
                newReferenceToSave.DisplayList.Add(refInfo);

                loadReferenceDialog.ReferenceToSave = savedReferences;
                loadReferenceDialog.NewReferenceToSave = newReferenceToSave;

                loadReferenceDialog.IsLoading = false;
                
                if (loadReferenceDialog.ShowDialog() == DialogResult.OK)
                {
                    // updated the saved reference in case a new data set was captured
                    var dialogReference = new ReferenceDisplayList();

                    // Only entries on the measurement's server are kept, because each display list
                    // is saved per server.
                    foreach (ReferenceDisplayInfo referenceInfo in loadReferenceDialog.ReferenceToSave.DisplayList)
                    {
                        if (referenceInfo.Server == selectedMeasurement.Id.Server)
                        {
                            dialogReference.DisplayList.Add(referenceInfo);
                        }
                    }

                    ReferenceSaver.SaveDisplayList(dialogReference, selectedMeasurement.Id.Server);
                    // The first file name chosen in the dialog is used, or the generated default
                    // name when the dialog returns none.
                    string filename = loadReferenceDialog.FileNames.Length == 0 ? unknownName : loadReferenceDialog.FileNames[0];
                    ReferenceSaver.SaveReference(new ReferenceSerializable(newRef, data, filename), filename, selectedMeasurement.Id.Server);
                }
                // if the list was updated while the save dialog was open, we cannot delete entries here
                // we can only add new entries after the ones already there!!!
                if (loadReferenceDialog.ListNeedsUpdate)
                {
                    // this is ugly but the best we can do for now...
                    var snapshotsByServer = loadReferenceDialog.ReferenceToSave.DisplayList
                        .Cast<ReferenceDisplayInfo>()
                        .GroupBy(item => item.Server, item => item, (key, items) => new { Server = key, Snapshots = items.ToList() });
                    foreach (var serverGroup in snapshotsByServer)
                    {
                        var referenceList = new ReferenceDisplayList();
                        referenceList.DisplayList.AddRange(serverGroup.Snapshots);
                        ReferenceSaver.SaveDisplayList(referenceList, serverGroup.Server);
                    }
                }
                
                loadReferenceDialog.Dispose();
            }
        }

        /// <summary>
        /// Save the current data in the snapshot manager. Used for Orbit plots (multiple dut's)
        /// </summary>
        public void saveSnapshot(ITreeElement selectedMeasurement, IScalarDataList data, IYaxis refaxis)
        {
            if (refaxis != null)
            {
                // Filled in the same order as data, so index i later pairs each reference with its
                // data item and its dialog file name.
                ArrayList newRefs = new ArrayList();

                ReferenceDisplayList savedReferences = ReferenceSaver.LoadDisplayList();
                var newReferenceToSave = new ReferenceDisplayList();

                int i = 1;
                // save the new references as the new unsaved
                foreach (IScalarData newSnapshotData in data)
                {
                    var newRef = new ScalarRefence(selectedMeasurement, newSnapshotData, refaxis);
                    // Every new entry's name comes from the stored-entry count, which stays the
                    // same through this loop; for example, with 4 stored entries the name is
                    // "Unknown-4".
                    string unknownName = "Unknown-" + savedReferences.DisplayList.Count;
                    ReferenceDisplayInfo refInfo = new ReferenceDisplayInfo(unknownName, newRef);
                    newReferenceToSave.DisplayList.Add(refInfo);
                    newRefs.Add(newRef);
                    i++;
                }
                
                LoadReference loadReferenceDialog = new LoadReference();
                loadReferenceDialog.ReferenceToSave = savedReferences;
                loadReferenceDialog.NewReferenceToSave = newReferenceToSave;

                loadReferenceDialog.IsLoading = false;
                if (loadReferenceDialog.ShowDialog() == DialogResult.OK)
                {
                    // updated the saved reference in case a new data set was captured
                    var dialogReference = new ReferenceDisplayList();

                    foreach (ReferenceDisplayInfo referenceInfo in loadReferenceDialog.ReferenceToSave.DisplayList)
                    {
                        if (referenceInfo.Server == selectedMeasurement.Id.Server)
                        {
                            dialogReference.DisplayList.Add(referenceInfo);
                        }
                    }

                    // The counter is reset so that newRefs and FileNames are indexed in step with
                    // the data enumeration; FileNames needs one name for each data item.
                    i = 0;
                    foreach (IScalarData newSnapshotData in data)
                    {
                        // The per-server display list is written once for each data item before
                        // that item's reference is saved.
                        ReferenceSaver.SaveDisplayList(dialogReference, selectedMeasurement.Id.Server);
                        ReferenceSaver.SaveReference(new ReferenceSerializable((IScalarReference)newRefs[i], newSnapshotData, loadReferenceDialog.FileNames[i]), loadReferenceDialog.FileNames[i], selectedMeasurement.Id.Server);
                        i++;
                    }
                }
                // if the list was updated while the save dialog was open, we cannot delete entries here
                // we can only add new entries after the ones already there!!!
                if (loadReferenceDialog.ListNeedsUpdate)
                {
                    // this is ugly but the best we can do for now...
                    var snapshotsByServer = loadReferenceDialog.ReferenceToSave.DisplayList
                        .Cast<ReferenceDisplayInfo>()
                        .GroupBy(item => item.Server, item => item, (key, items) => new { Server = key, Snapshots = items.ToList() });
                    // The stored display lists are rewritten per server from the dialog's list, as
                    // in the other dialog methods.
                    foreach (var serverGroup in snapshotsByServer)
                    {
                        var referenceList = new ReferenceDisplayList();
                        referenceList.DisplayList.AddRange(serverGroup.Snapshots);
                        ReferenceSaver.SaveDisplayList(referenceList, serverGroup.Server);
                    }
                }
                
                loadReferenceDialog.Dispose();
            }
        }

        /// <summary>
        /// Disable the reference for the given measurement.
        /// </summary>
        public void DisableSnapshot(ITreeElement measurement, Displays.Display userDisplay)
        {
            // The settings flag is cleared on every ShowMeasurement that points to this
            // measurement.
            foreach (ShowMeasurement showMeasurement in settings.ShowMeasurements)
            {
                if (showMeasurement.Measurement == measurement)
                {
                    showMeasurement.ShowSnapShot = false;
                }
            }
            // The plot is changed only when the measurement has an overlay on this display; its
            // RefPlot is left as it is.
            if (userDisplay.OverlayGet(measurement) != null)
            {
                ((IScalarPlot)this.plotArray[measurement]).ShowSnapShot = false;
            }

            // Removing the cached entry means a later load adds a fresh one.
            if (cashedSnapshots.ContainsKey(measurement))
                cashedSnapshots.Remove(measurement);

        }
        /// <summary>
        /// Disable references for all measurements.
        /// </summary>
        public void DisableSnapshotForAll(Displays.Display userDisplay)
        {
            // The same steps as DisableSnapshot are applied to each ShowMeasurement in the
            // settings.
            foreach (ShowMeasurement showMeasurement in settings.ShowMeasurements)
            {
                showMeasurement.ShowSnapShot = false;
                if (userDisplay.OverlayGet(showMeasurement.Measurement) != null)
                {
                    ((IScalarPlot)this.plotArray[showMeasurement.Measurement]).ShowSnapShot = false;
                }
                if (cashedSnapshots.ContainsKey(showMeasurement.Measurement))
                    cashedSnapshots.Remove(showMeasurement.Measurement);
            }
        }
    }
}
