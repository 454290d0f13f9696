using System;
using System.Collections;

namespace NorsaVex.Compass.DataModel
{
    /// <summary>
    /// Computes profiles of measurements over the tacho speed
    /// </summary>
    public class ProfileSynthesizer : ScalarDataBaseclass
    {
        #region Class Construction

        /// <summary>
        /// 
        ///  Constructor.
        ///
        ///  
        /// </summary>
        ///
        public ProfileSynthesizer(IScalarData tacho, int length)
        {
            this.tacho = tacho;
            numberOfSlots = length;
            profiles = new Hashtable();
            profilesComputed = false;
            // Only this constructor follows tacho changes; the fixed-range one never calls
            // initializeSpan.
            initializeSpan();
        }

        /// <summary>
        /// 
        ///  Constructor.
        ///
        ///  
        /// </summary>
        ///
        public ProfileSynthesizer(IScalarData tacho, double min, double max, int length)
        {
            this.tacho = tacho;
            minRpm = min;
            maxRpm = max;
            numberOfSlots = length;
            // With 0..3000 rpm and 30 slots the step is 100 rpm.
            stepSize = (maxRpm - minRpm) / numberOfSlots;
            profiles = new Hashtable();
            profilesComputed = false;
        }

        #endregion

        /// <summary>
        /// Returns the number of profiles.
        /// </summary>
        public int Count
        {
            get
            {
                ensureProfilesAreComputed();
                return (list == null) ? 0 : list.Count;
            }
        }

        /// <summary>
        /// Returns the i'th profile.
        /// </summary>
        public IScalarData this[int index]
        {
            get
            {
                ensureProfilesAreComputed();
                return (IScalarData)list[index];
            }
        }

        /// <summary>
        /// Returns the profile list.
        /// </summary>
        public Hashtable ProfileList
        {
            get
            {
                ensureProfilesAreComputed();
                return profilelist;
            }
        }
        /// <summary>
        /// iterates over all profiles
        /// </summary>
        public new IEnumerator GetEnumerator()
        {
            ensureProfilesAreComputed();
            return list.GetEnumerator();
        }


        /// <summary>
        /// 
        /// Adds a measurement for which a profile is computed.
        /// 
        /// </summary>
        public void AddMeasurement(object key, IScalarData meas)
        {
            if (!profiles.Contains(key))
            {
                 profiles.Add(key, meas);
                Invalidate();
            }
        }

        /// <summary>
        ///  
        /// Removes a measurement.
        /// 
        /// </summary>
        public void RemoveMeasurement(object key)
        {
            if (profiles.Contains(key))
            {
                profiles.Remove(key);
                Invalidate();
            }
        }

        #region Class Properties

        /// <summary>
        /// Maximale X-achsenwert
        /// </summary>
        public double MaxX
        {
            get
            {
                return maxRpm;
            }
        }

        /// <summary>
        /// Minimale X-Achsenwert
        /// </summary>
        public double MinX
        {
            get
            {
                return minRpm;
            }
        }

        #endregion

        #region Change Event management

        /// <summary>
        /// 
        /// This method set the flag for
        /// <i><b>profilesComputed</b></i> so that the next
        /// method call triggers an re-calculation
        /// 
        /// </summary>
        public void Invalidate()
        {
            profilesComputed = false;
        }

        /// <summary>
        /// Will be called whenever the tacho changes.
        /// </summary>
        private void spanChanged(object sender, EventArgs args)
        {
            initializeSpan();
            Invalidate();
            Notify();
        }

        #endregion

        /// <summary>
        /// 
        /// This method makes sure calculations are done.
        /// </summary>
        private void ensureProfilesAreComputed()
        {
            if (!profilesComputed)
            {
                computeProfiles();
            }
        }

        /// <summary>
        /// 
        /// This computes the profiles of all measurements.
        ///
        /// </summary>
        ///
        private void computeProfiles()
        {
            list = new ArrayList();
            profilelist = new Hashtable();
            initializeTachoProfile();
            foreach (DictionaryEntry item in profiles)
            {
		        ScalarDataWrapper profile = new ScalarDataWrapper(item.Value as IScalarData);
                ArrayList l = calculateMeasProfile((IScalarData)item.Value);
                profile.List = l;
                profilelist.Add(item.Key, profile);
                list.Add(profile);
            }
            profilesComputed = true;
        } // computeProfiles()


        /// <summary>
        ///  
        ///  This initializes the profile span and step size.
        ///  if changes have happened, the profiles need to be recalculated
        /// </summary>
        private void initializeSpan()
        {
            // The MinMaxComputer and its subscription to the tacho are made on the first call
            // only; it recomputes its values after each tacho change.
            if (tachoMM == null)
            {
                tachoMM = new MinMaxComputer(tacho);
                tachoMM.Changed += spanChanged;
            }
            // calculate max y-value
            if (!tachoMM.MaxValue.Invalid && !tachoMM.MinValue.Invalid)
            {
                // step sizes of 100 or 1000
                double stepSize = (Math.Max(
                    Math.Abs((float)tachoMM.MaxValue), Math.Abs((float)tachoMM.MinValue)
                    ) > 10000) ? 1000 : 100;
                minRpm = stepSize * Math.Floor((float)tachoMM.MinValue / stepSize); // gerundet
                maxRpm = stepSize * Math.Ceiling((float)tachoMM.MaxValue / stepSize);
                // A constant speed would give a zero-width range and a zero step, so the range is
                // widened by one step on each side.
                if(minRpm == maxRpm)
                {
                    minRpm -= stepSize;
                    maxRpm += stepSize;
                }
            }
            else
            {
                minRpm = 0.0;
                maxRpm = 0.0;
            }
            // This local variable hides the stepSize field only inside the if block; this line
            // sets the field.
            stepSize = (maxRpm - minRpm) / numberOfSlots;
        }

        /// <summary>
        /// 
        /// This method calculates the slot, where a scalar point
        /// belongs to.
        /// 
        /// </summary>
        ///
        /// <param name="point">scalar point</param>
        /// 
        private ProfileSlot getProfileSlot(IScalarPoint point)
        {
            // Invalid or out-of-range speeds map to slot 0, the sentinel that calculateMeasProfile
            // removes; a speed at maxRpm belongs to the last slot.
            if(point.YMax.Invalid || point.YMin.Invalid || point.YMin.Value > maxRpm || point.YMax.Value < minRpm)
                return new ProfileSlot(point.X, 0, 0);

            // Slots are numbered from 1: with min 0 and step 100, a speed of 250 gives slot 3, and
            // the result is capped at numberOfSlots.
            int max = Math.Min((int)Math.Floor((point.YMax.Value - minRpm) / stepSize) + 1, numberOfSlots);
            int min = Math.Max(Math.Min((int)Math.Floor((point.YMin.Value - minRpm) / stepSize) + 1, numberOfSlots), 1);
            return new ProfileSlot(point.X, min, max);
        }

        /// <summary>
        /// 
        /// This creates a table of slots in regard to
        /// its belongings to the tacho pulses.
        /// 
        /// </summary>
        private void initializeTachoProfile()
        {
            ProfileSlot tachoSlot = new ProfileSlot(0.0, 0, 0);
            ProfileSlot lastSlot = new ProfileSlot(0.0, 0, 0);
            tachoProfile = new ArrayList();
	        for(int i=0; i<tacho.Count; i++)
            {
                tachoSlot = getProfileSlot(tacho[i]);
		        // Consecutive tacho samples in the same slot range collapse into one entry that
		        // keeps the latest time.
		        if (!tachoSlot.Equals(lastSlot))
                {
                    tachoProfile.Add(tachoSlot);
                    lastSlot = tachoSlot;
		        }
                else
                {
                    // Removes by reference, and the argument is the last item that was added, so
                    // the entry being replaced is exactly that last one.
                    tachoProfile.Remove(lastSlot);
                    tachoProfile.Add(tachoSlot);
                }
	        }
        } // initializeTachoProfile

        /// <summary>
        /// 
        /// This merges the tacho with the measurement.
        /// 
        /// </summary>
        private ArrayList calculateMeasProfile(IScalarData meas)
        {
            ArrayList newList = new ArrayList();
            // Creates numberOfSlots + 1 points, with index 0 as the sentinel; the centres sit half
            // a step below each slot's upper edge.
            for(int i=0; i<=numberOfSlots; i++)
                newList.Add(new DefaultScalarPoint(minRpm + stepSize * i - stepSize / 2, 
                               MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue));
            // copy measurement into slots
            IScalarPoint measValue = new DefaultScalarPoint(tacho.MinX, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue);
            int j = 0;
            // Samples taken before the tacho's first time set the value that is carried into the
            // first slot range.
            while (j < meas.Count && meas[j].X < tacho.MinX)
            {
                measValue = meas[j].YLast.Invalid ? new DefaultScalarPoint(tacho.MinX, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue, MeasurementValue.InvalidValue) : meas[j];
                j++;
            }
            foreach(ProfileSlot l in tachoProfile)
            {
                // The last known value is written into the current slot range first, so a range
                // without its own samples still shows the value in force.
                for(int i=l.Min; i<=l.Max; i++)
                    updateSlot((DefaultScalarPoint)newList[i], measValue);
                // Samples up to the end time of this tacho range fold into its slots; both series
                // must be sorted by X.
                while(j < meas.Count && meas[j].X < l.X)
                {
                    measValue = meas[j];
		            for(int i=l.Min; i<=l.Max; i++)
                        updateSlot((DefaultScalarPoint)newList[i], measValue);
		            j ++;
                }
            }
            newList.RemoveAt(0); //entfernen Anfangswert (außerhalb des Bereiches gelegen)
            return newList;
        } // calculateMeasProfile(Meas)


        /// <summary>
        /// 
        /// This updates a slot  if necessary.
        /// 
        /// </summary>
        ///
        /// <param name="slot">slot with data</param>
        /// <param name="meas">actual profile point</param>
        /// 
        private void updateSlot(DefaultScalarPoint slot,
                                  IScalarPoint meas)
        {
            slot.YMin = MeasurementValue.Min(slot.YMin, meas.YMin);
            slot.YMax = MeasurementValue.Max(slot.YMax, meas.YMax);
            // YLast always takes the most recent value, even when it is invalid.
            slot.YLast = meas.YLast;
        } // updateSlot(Point, ProfPoint)

        #region Subclasses

        /// <summary>
        ///
        /// Help class for adressing the profile slot.
        /// Slot 0 means no slot.
        ///
        /// </summary>
        private class ProfileSlot
        {
            private double time;
            private int max;
            private int min;
            public ProfileSlot(double time, int min, int max)
            {
                this.time = time;
                this.max = max;
                this.min = min;
            }
            public int Max
            {
                get { return max; }
            }
            public int Min
            {
                get { return min; }
            }
            public double X
            {
                get { return time; }
            }
            /// <summary>
            /// Compares only the slot range and ignores time; this overloads Equals rather than
            /// overriding it.
            /// </summary>
            public bool Equals(ProfileSlot slot)
            {
                return (Max == slot.Max && Min == slot.Min);
            }
        }
        #endregion

        #region Class Data

        Hashtable profiles; // Eine Tabelle, in der alle Messungen mit ihren
                            // Profilen abgelegt werden.
        Hashtable profilelist; // Eine Tabelle, in die erst verzeigert wird,
                               // wenn das Profil berechnet wurde.
        IScalarData tacho; // Das Tachosignal.
        MinMaxComputer tachoMM; // Min and max of the tacho; only the constructor that follows the tacho sets it.
        double minRpm; // The chart's min x-value.
        double maxRpm; // The chart's max x-value.
        double stepSize; // StepSize between 2 plot points.
        int numberOfSlots; // Number of slots in the profile between min and max x-value.
        ArrayList tachoProfile; // Profile of the tacho measurement. It's a list of type ProfileSlot.

        /// <summary>
        /// 
        /// Ergebnistablelle, in die alle errechneten Profile eingetragen
        /// werden.
        ///
        /// </summary>
        private IList list;

        /// <summary>
        /// Zeigt an, obe die Ergebnistabelle up to date ist.
        /// </summary>
        private bool profilesComputed;

        #endregion

    }
}
