/*
 * Reduces a list of timestamped segment data entries to one SegData result. The abstract base
 * holds the list and a from..to window in Unix time, and it can report whether any entry falls
 * inside that window. Each subclass computes Data anew on every read. The max-hold and min-hold
 * variants fold every entry inside the window, bin by bin, into a copy of the first one, widen its
 * speed range and record the earliest and latest times in StartTime and EndTime. The single
 * variant instead returns the stored entry nearest the centre of the PlotModel's delta window.
 */
using System;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using static NorsaVex.Compass.Extensions.PlotModelExtensions;
using NorsaVex.Compass.WebServiceDef.PlotServer;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;
using log4net;
using NorsaVex.Compass.PlotInternals;

namespace NorsaVex.Compass.Plot.Internals
{
    /// <summary>
    /// Condenses the segment data lying in the window from..to, given in Unix time, into one
    /// result; StartTime and EndTime are set while Data is read.
    /// </summary>
    internal abstract class SegCompressionBase
    {
        /// <summary>
        /// May be null; every reader checks for null and for an empty list before indexing, and no
        /// code here adds to or removes from the list.
        /// </summary>
        protected ISegDataList segmentedList = null;
        /// <summary>
        /// Window bounds in Unix time, compared directly against each entry's TimeStamp with both
        /// ends inclusive; a from greater than to matches nothing.
        /// </summary>
        protected double from;
        protected double to;
        protected SegData data = new SegData();

        public abstract SegData Data { get; }

        /// <summary>
        /// Only stores the arguments; the list is first walked when Data or IsValidSpectrum is
        /// read.
        /// </summary>
        public SegCompressionBase(double from, double to, ISegDataList spectra)
        {
            this.segmentedList = spectra;
            this.from = from;
            this.to = to;
        }

        /// <summary>
        /// Hold their default values until Data is read, and each read overwrites them.
        /// </summary>
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        /// <summary>
        /// True when at least one entry has a timestamp inside the window, bounds included; null or
        /// empty lists give false.
        /// </summary>
        public bool IsValidSpectrum {
            get {
                if (this.segmentedList != null && this.segmentedList.Count > 0) {
                    for (int i = 0; i < this.segmentedList.Count; i++) {
							SingleSegData spectrum = this.segmentedList[i];
							// Every entry visited is logged at debug level together with both
							// window bounds converted to DateTime, up to and including the first
							// match.
							Log.Debug("Zeitstempel Spektrum: " + spectrum.TimeStamp);
							Log.Debug ("Zeitstempel Settings from: " + UnixTime.ToDateTime (from));
							Log.Debug ("Zeitstempel Settings to: " + UnixTime.ToDateTime (to));
                        // Entries without a timestamp are skipped, and the first match ends the
                        // scan.
                        if (spectrum.TimeStamp.HasValue && spectrum.TimeStamp >= from
                            && spectrum.TimeStamp <= to) {
                            return true;
                        }
                    }

                    return false;
                } else {
                    return false;
                }
            }
        }

		private readonly static ILog Log = LogManager.GetLogger(typeof(SegCompressionBase));
    }

    internal class MaxholdSeg : SegCompressionBase
    {

        public MaxholdSeg(double from, double to, ISegDataList spectra)
            : base(from, to, spectra)
        {

        }

        public override SegData Data {
            get {
                // Each read walks the whole list again and builds a new result object.
                if (this.segmentedList != null && this.segmentedList.Count > 0) {
                    SegData orderSpectrum = this.segmentedList[0].SegData;

                    SegData spectrumAmplitude = null;
                    Int32 count = 0;

                    for (Int32 i = 0; i < this.segmentedList.Count; i++) {
                        SegData spectrum = this.segmentedList[i].SegData;

                        // Entries outside the window or without a timestamp are ignored
                        // completely, so they affect neither speeds, bins nor times.
                        if (spectrum.TimeStamp.HasValue && spectrum.TimeStamp >= from
                            && spectrum.TimeStamp <= to) {
                            if (count == 0) {
								// The first entry inside the window is copied so that folding the
								// others in does not change the stored data.
								spectrumAmplitude = new SegData() {
									NodeKey = spectrum.NodeKey,
									Direction = spectrum.Direction,
									MaxSpeed = spectrum.MaxSpeed,
									MinSpeed = spectrum.MinSpeed,
									TimeStamp = spectrum.TimeStamp,
									Values = spectrum.Values.Copy()
								};
                                // Both start at the first match's time, so a single match leaves
                                // StartTime equal to EndTime.
                                StartTime = UnixTime.ToDateTime(spectrum.TimeStamp.Value);
                                EndTime = UnixTime.ToDateTime(spectrum.TimeStamp.Value);
                            } else {
                                // The result takes the earliest timestamp among all entries inside
                                // the window.
                                spectrumAmplitude.TimeStamp = spectrumAmplitude.TimeStamp < spectrum.TimeStamp ? spectrumAmplitude.TimeStamp : spectrum.TimeStamp;

                                // StartTime und EndTime von allen Spektren prüfen
                                var current = UnixTime.ToDateTime(spectrum.TimeStamp.Value);
                                // For example, matches at 300, 100 and 200 give StartTime 100 and
                                // EndTime 300.
                                StartTime = StartTime < current ? StartTime : current;
                                EndTime = EndTime > current ? EndTime : current;
                            }

                            // count drives both the first-entry branch above and the direction
                            // rule after the loop.
                            count++;

                            // This also runs for the first match, where it compares the copy with
                            // its own source and changes nothing. The result ends up spanning the
                            // smallest MinSpeed and the largest MaxSpeed seen.
                            spectrumAmplitude.MaxSpeed = Math.Max(spectrum.MaxSpeed, spectrumAmplitude.MaxSpeed);
                            spectrumAmplitude.MinSpeed = Math.Min(spectrum.MinSpeed, spectrumAmplitude.MinSpeed);

                            // The harmonic count comes from the first match. For example, bins
                            // [1,5,2] and [3,4,2] fold to [3,5,2].
                            for (Int32 harmonic = 0; harmonic < spectrumAmplitude.Values.Length; harmonic++) {
                                // A harmonic whose bin count differs from the first entry's is
                                // skipped rather than merged.
                                if (spectrumAmplitude.Values[harmonic].Length == spectrum.Values[harmonic].Length) {
                                    for (Int32 bin = 0; bin < spectrumAmplitude.Values[harmonic].Length; bin++) {
                                        spectrumAmplitude.Values[harmonic][bin] = Math.Max(spectrumAmplitude.Values[harmonic][bin], spectrum.Values[harmonic][bin]);
                                    }
                                }
                            }
                        }
                    }

                    // Folding several entries makes the direction unknown, while a single match
                    // keeps its own direction.
                    if(spectrumAmplitude != null)
                        spectrumAmplitude.Direction = (count > 1) ? RotationDirection.unknown : spectrumAmplitude.Direction;

                    // Null when no entry falls inside the window.
                    return spectrumAmplitude;
                } else {
                    return null;
                }
            }
        }
    }

    internal class MinholdSeg : SegCompressionBase
    {

        public MinholdSeg(double from, double to, ISegDataList spectra)
            : base(from, to, spectra)
        {
            
        }

        /// <summary>
        /// Same folding as the max-hold, but each bin keeps its smallest value.
        /// </summary>
        public override SegData Data {
            get {
                // Follows the same steps as the max-hold getter; only the bin fold differs.
                if (this.segmentedList != null && this.segmentedList.Count > 0) {
                    SingleSegData orderSpectrum = this.segmentedList[0];

                    SegData spectrumAmplitude = null;
                    Int32 count = 0;

                    for (Int32 i = 0; i < this.segmentedList.Count; i++) {
                        SegData spectrum = this.segmentedList[i].SegData;

                        if (spectrum.TimeStamp.HasValue && spectrum.TimeStamp >= from
                            && spectrum.TimeStamp <= to) {
                            if (count == 0) {
								spectrumAmplitude = new SegData() {
									NodeKey = spectrum.NodeKey,
									Direction = spectrum.Direction,
									MaxSpeed = spectrum.MaxSpeed,
									MinSpeed = spectrum.MinSpeed,
									TimeStamp = spectrum.TimeStamp,
									Values = spectrum.Values.Copy()
								};
                                StartTime = UnixTime.ToDateTime(spectrum.TimeStamp.Value);
                                EndTime = UnixTime.ToDateTime(spectrum.TimeStamp.Value);
                            } else {
                                spectrumAmplitude.TimeStamp = spectrumAmplitude.TimeStamp < spectrum.TimeStamp ? spectrumAmplitude.TimeStamp : spectrum.TimeStamp;

                                // StartTime und EndTime von allen Spektren prüfen
                                var current = UnixTime.ToDateTime(spectrum.TimeStamp.Value);
                                StartTime = StartTime < current ? StartTime : current;
                                EndTime = EndTime > current ? EndTime : current;
                            }

                            count++;

                            // Speeds widen here as well, exactly as in the max-hold, even though
                            // the bins keep their minima.
                            spectrumAmplitude.MaxSpeed = Math.Max(spectrum.MaxSpeed, spectrumAmplitude.MaxSpeed);
                            spectrumAmplitude.MinSpeed = Math.Min(spectrum.MinSpeed, spectrumAmplitude.MinSpeed);

                            for (Int32 harmonic = 0; harmonic < spectrumAmplitude.Values.Length; harmonic++) {
                                if (spectrumAmplitude.Values[harmonic].Length == spectrum.Values[harmonic].Length) {
                                    for (Int32 bin = 0; bin < spectrumAmplitude.Values[harmonic].Length; bin++) {
                                        // For example, bins [1,5,2] and [3,4,2] fold to [1,4,2].
                                        spectrumAmplitude.Values[harmonic][bin] = Math.Min(spectrumAmplitude.Values[harmonic][bin], spectrum.Values[harmonic][bin]);
                                    }
                                }
                            }
                        }
                    }

                    // As in the max-hold, more than one match gives an unknown direction.
                    if (spectrumAmplitude != null)
                        spectrumAmplitude.Direction = (count > 1) ? RotationDirection.unknown : spectrumAmplitude.Direction;           

                    return spectrumAmplitude;
                }
                return null;
            }
        }
    }

    internal class SingleSeg : SegCompressionBase
    {
        /// <summary>
        /// Supplies DeltaUnixStartTime and DeltaUnixEndTime. Data uses only these; from and to
        /// matter solely to IsValidSpectrum.
        /// </summary>
        readonly PlotModel settings;

        public SingleSeg(double from, double to, ISegDataList spectra, PlotModel settings)
            : base(from, to, spectra)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Picks the entry closest to the middle of the settings' delta window. An empty list gives
        /// a new empty object, whereas no match gives null.
        /// </summary>
        public override SegData Data {
            get {
                if (this.segmentedList != null && this.segmentedList.Count > 0) {
                    // Starting distance is the largest allowed gap; entries further from the
                    // centre than this are never chosen.
                    double minDistance = 315360000;
                    // Stays null unless some entry lies inside the delta window and closer to its
                    // centre than the starting distance.
                    SegData immediateSpectrum = null;

                    for (Int32 i = 0; i < this.segmentedList.Count; i++) {
                        SegData spectrum = this.segmentedList[i].SegData;

                        // The comparison is strict, so on a tie the entry earlier in the list is
                        // kept. For example, in a 1000..2000 window, entries at 1400 and then 1600
                        // are both 100 away, and 1400 remains chosen.
                        if (spectrum.TimeStamp != null && TimeDistanceFromCenter(spectrum.TimeStamp.Value) < minDistance) {
                            // This uses the settings' delta window, not from..to.
                            if (spectrum.TimeStamp >= settings.DeltaUnixStartTime
                            && spectrum.TimeStamp <= settings.DeltaUnixEndTime) {

                                // minDistance shrinks only for entries inside the delta window, so
                                // a closer entry lying outside it does not block a farther one
                                // inside.
                                minDistance = TimeDistanceFromCenter(spectrum.TimeStamp.Value);
                                // The stored entry itself is returned, not a copy, so changes made
                                // to the result reach the list's own data.
                                immediateSpectrum = spectrum;
                                // Both times equal the chosen entry's timestamp and are
                                // overwritten each time a closer entry is found.
                                StartTime = UnixTime.ToDateTime(spectrum.TimeStamp.Value); ;
                                EndTime = UnixTime.ToDateTime(spectrum.TimeStamp.Value);
                            }
                        }
                    }

                    return immediateSpectrum;
                } else {
                    return new SegData();
                }
            }
        }

        private Double TimeDistanceFromCenter(Double profileTime)
        {
            // For example, a window from 1000 to 2000 has its centre at 1500, so a time of 1700 is
            // 200 away.
            return Math.Abs(profileTime - (settings.DeltaUnixStartTime + (settings.DeltaUnixEndTime - settings.DeltaUnixStartTime) / 2));
        }
    }
}
