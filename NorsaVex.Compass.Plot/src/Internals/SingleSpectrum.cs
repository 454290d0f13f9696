/*
 * Picks one spectrum out of a list instead of combining them. The Data getter chooses the spectrum
 * whose timestamp is closest to the middle of the DeltaUnixStartTime..DeltaUnixEndTime window in
 * the plot settings, then copies its points into the shared wrapper. This window comes from the
 * settings, not from the from and to values given to the base class.
 */
using System;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.Plot.Internals
{
    internal class SingleSpectrum : SpectrumCompressionBase
    {
        private readonly PlotModel settings;

        public SingleSpectrum(
            double from,
            double to,
            IScalarDataList spectra,
            PlotModel settings)
            : base(from, to, spectra)
        {
            this.settings = settings;
        }

        public override IScalarData Data
        {
            get
            {
                if (spectra != null && spectra.Count > 0)
                {
                    // This is the starting bound for the search, so a spectrum farther than this
                    // from the centre is never chosen.
                    double distance = 315360000;
                    IScalarData spec = null;
                    foreach (IScalarData sp in spectra)
                    {
                        // Strict less-than keeps the first of two equally close spectra. For a
                        // window of 100 to 200 the centre is 150; spectra at 120 and 170 are 30
                        // and 20 away, so 170 wins.
                        if (
                            (TimeDistanceFromCenter(UnixTime.FromDateTime(sp.TimeStamp)) < distance) && (UnixTime.FromDateTime(sp.TimeStamp) >= settings.DeltaUnixStartTime &&
                                                                                                          UnixTime.FromDateTime(sp.TimeStamp) <= settings.DeltaUnixEndTime))
                        {
                            distance = TimeDistanceFromCenter(UnixTime.FromDateTime(sp.TimeStamp));
                            spec = sp;
                        }
                    }
                    // If no spectrum lies inside the settings window, an empty collection is
                    // returned.
                    if (spec == null)
                    {
                        return new EmptyCollection();
                    }
                    this.list.Clear();
                    // spec is set here, since an empty window has already returned an empty
                    // result.
                    for (int i = 0; i < spec.Count; i++)
                    {
                        // Each point's YMax is copied into all three values.
                        list.Add(new DefaultScalarPoint(spec[i].X, spec[i].YMax,
                            spec[i].YMax, spec[i].YMax));
                    }
                    this.data.List = list;
                    this.data.TimeStamp = spec.TimeStamp;
                    this.data.Rpm = spec.Rpm;
                    // MaxRpm is set to the spectrum's Rpm, so both speed fields hold the same
                    // value.
                    this.data.MaxRpm = spec.Rpm;
                    this.data.XResolution = spec.XResolution;
                    this.data.CPBOffset = spec.CPBOffset;
                    return this.data;
                }
                else
                {
                    return new EmptyCollection();
                }
            }
        }

        /// <summary>
        /// Returns the absolute number of seconds between a Unix time and the window midpoint,
        /// start + (end − start) / 2.
        /// </summary>
        private double TimeDistanceFromCenter(double profileTime)
        {
            return
                Math.Abs(
                    profileTime -
                    (settings.DeltaUnixStartTime +
                     (settings.DeltaUnixEndTime - settings.DeltaUnixStartTime)/2));
        }
    }
}
