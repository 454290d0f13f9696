/*
 * Compares one kind of measurement setup, edited against stored, matching entries by their Digest
 * string. The constructor indexes both arrays by digest and records the union of digests.
 * DetectMeasurementChanges walks that union in sorted order and marks each entry new, deleted,
 * modified or unchanged. Along the way it sets versions, collects deleted generic parameters and
 * writes readable change lines. Its result list puts deleted entries first, then the rest.
 */
using System;
using System.Collections;
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.CompassSimulator;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.Setup
{
    class MeasurementChanges
    {
        /// <summary>
        /// Maps each digest to its setup for one side; when an array holds two entries with the
        /// same digest, the first is kept.
        /// </summary>
        private Hashtable newMeasurements = new Hashtable();
        private Hashtable orgMeasurements = new Hashtable();
        /// <summary>
        /// Union of digests from both sides. Values start null and are filled by
        /// DetectMeasurementChanges with the entry that goes into the result.
        /// </summary>
        private Hashtable allMeasurements = new Hashtable();

        public MeasurementChanges(MeasurementSetup[] newMeas, MeasurementSetup[] orgMeas)
        {
            if (newMeas != null)
            {
                foreach (MeasurementSetup s in newMeas)
                {
                    string digest = s.Digest;
                    if (!this.newMeasurements.Contains(digest))
                        this.newMeasurements[digest] = s;
                    if (!allMeasurements.Contains(digest))
                        allMeasurements[digest] = null;
                }
            }
            if (orgMeas != null)
            {
                foreach (MeasurementSetup s in orgMeas)
                {
                    string digest = s.Digest;
                    if (!this.orgMeasurements.Contains(digest))
                        this.orgMeasurements[digest] = s;
                    if (!allMeasurements.Contains(digest))
                        allMeasurements[digest] = null;
                }
            }
        }

        /// <summary>
        /// Fills allMeas with the merged setups and delGen with generic parameters to delete,
        /// appends lines to changeList, and returns true if any entry is new, deleted or changed.
        /// Both output lists are cleared first; changeList is only appended to.
        /// </summary>
        public bool DetectMeasurementChanges(ArrayList allMeas, ArrayList delGen, ArrayList changeList, string server)
        {
            bool hasChanged = false;
            allMeas.Clear();
            delGen.Clear();
            ArrayList keys = new ArrayList(allMeasurements.Keys);
            keys.Sort();
            foreach (string key in keys)
            {
                MeasurementSetup newMeas = this.newMeasurements[key] as MeasurementSetup;
                MeasurementSetup orgMeas = this.orgMeasurements[key] as MeasurementSetup;
                if (newMeas != null && orgMeas != null)
                { // Comparison
                    allMeasurements[key] = newMeas;
                    // The version is reset to the stored one before comparing, so a change raises
                    // it to exactly one above the stored value.
                    newMeas.SetupVersion = orgMeas.SetupVersion;
                    ReflectChanges r = new ReflectChanges(newMeas, orgMeas);
                    string[] changedList;
                    if (r.HasChanged(out changedList, server))
                    {
                        hasChanged = true;
                        newMeas.SetupVersion++;
                        newMeas.Status = SetupStatus.Modified;
                        if (newMeas.GenericParameters != null)
                        {
                            // On a changed measurement, only the parameters already marked deleted
                            // are collected.
                            foreach (GenParameter p in newMeas.GenericParameters)
                                if (p.State == SetupStatus.Deleted)
                                    delGen.Add(p);
                        }
                        this.addToChangeList(newMeas, changedList, changeList, server);
                    }
                    else
                        newMeas.Status = SetupStatus.Unchanged;

                }
                else if (newMeas != null)
                { // New
                    hasChanged = true;
                    allMeasurements[key] = newMeas;
                    // A new entry raises its own version by one.
                    newMeas.SetupVersion++;
                    newMeas.Status = SetupStatus.New;
                    this.addCreatedDeletedToChangeList(newMeas, changeList, SetupStatus.New);
                    this.markGenericParameters(newMeas.GenericParameters, SetupStatus.New);
                }
                else if (orgMeas != null)
                { // Deleted
                    hasChanged = true;
                    // A removed entry stays in the result as the stored object marked Deleted, and
                    // all of its generic parameters are marked and collected as deleted.
                    allMeasurements[key] = orgMeas;
                    orgMeas.Status = SetupStatus.Deleted;
                    this.addCreatedDeletedToChangeList(orgMeas, changeList, SetupStatus.Deleted);
                    this.markGenericParameters(orgMeas.GenericParameters, SetupStatus.Deleted);
                    if (orgMeas.GenericParameters != null)
                        delGen.AddRange(orgMeas.GenericParameters);
                }
            }
            // Two passes put deleted entries first, each group in sorted digest order: edited {A,
            // B} and stored {B, C} give [C, A, B].
            foreach (string key in keys)
                if (allMeasurements[key] != null &&
                         (allMeasurements[key] as MeasurementSetup).Status == SetupStatus.Deleted)
                    allMeas.Add(allMeasurements[key]);
            foreach (string key in keys)
                if (allMeasurements[key] != null &&
                    !((allMeasurements[key] as MeasurementSetup).Status == SetupStatus.Deleted))
                    allMeas.Add(allMeasurements[key]);

            return hasChanged;
        }
        private void addToChangeList(MeasurementSetup meas, string[] strings, ArrayList changesList, string server)
        {
            // A header line names the measurement, then one line per change follows. Array and
            // scalar headers are preceded by the machine state name, found by using MachineState
            // as an index into the definitions for this server.
            MachineStateDefinition[] msd = SetupModel.Instance.NodeService.GetMachineStateDefinitions(server);
            if (meas == null)
                return;
            if (meas is PrimaryMeasurementSetup)
            {
                changesList.Add(string.Format("{0} {1} ({2})", meas.SetupNumber, 
                    SetupTextRepository.Instance.GetText(string.Format("MeasName.{0}.Text", meas.Measname.ToString())).ToUpper(),
                    meas.Description));
            }
            else if (meas is ArrayMeasurementSetup)
            {
                changesList.Add(string.Format(" {0}",
                            msd[(meas as ArrayMeasurementSetup).MachineState].MachineStateName));
                changesList.Add(string.Format("  --> {0} {1} ({2})", meas.SetupNumber,
                    SetupTextRepository.Instance.GetText(string.Format("MeasName.{0}.Text", meas.Measname.ToString())).ToLower(),
                    meas.Description));
            }
            else if (meas is ScalarMeasurementSetup)
            {
                changesList.Add(string.Format(" {0}",
                            msd[(meas as ScalarMeasurementSetup).MachineState].MachineStateName));
                changesList.Add(string.Format("  --> {0} {1} ({2})", meas.SetupNumber,
                    SetupTextRepository.Instance.GetText(string.Format("MeasName.{0}.Text", meas.Measname.ToString())).ToUpper(),
                    meas.Description));
            }                

            foreach (string s in strings)
                changesList.Add("  --> --> " + s);

        }
        /// <summary>
        /// Lists property values of a whole created or deleted measurement; the flag passed to
        /// ExtractPropValues is true only for New.
        /// </summary>
        private void addCreatedDeletedToChangeList(MeasurementSetup meas, ArrayList changesList, SetupStatus setupStatus)
        {
            string[] strings = (string[])ReflectChangesTools.ExtractPropValues(meas, (setupStatus == SetupStatus.New)).ToArray(typeof(string));
            foreach (string s in strings)
                changesList.Add("  --> " + s);
        }
        /// <summary>
        /// Sets the same state on each parameter; a null array is skipped.
        /// </summary>
        private void markGenericParameters(GenParameter[] genParameter, SetupStatus setupStatus)
        {
            if (genParameter != null)
                foreach (GenParameter p in genParameter)
                    p.State = setupStatus;

        }
    }
}
