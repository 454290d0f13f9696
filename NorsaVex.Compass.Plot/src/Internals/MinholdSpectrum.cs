/*
 * Combines a list of spectra into one min-hold spectrum over the from..to window held by the base
 * class. The Data getter takes its bin positions from the first spectrum. For every spectrum whose
 * timestamp lies in the window, it keeps the smallest YMax seen in each bin and widens the time
 * and speed span. The same wrapper and list from the base class are refilled and returned on every
 * read, so reading Data again replaces the previous result.
 */
using System;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot.Internals
{
    internal class MinholdSpectrum : SpectrumCompressionBase
    {
        public override IScalarData Data
        {
            get
            {
                // A null or empty list yields an empty collection instead of the shared wrapper.
                if (spectra != null && spectra.Count > 0)
                {
                    IScalarData first = spectra[0];
                    // Every bin starts with InvalidValue in all three fields and takes its X from
                    // the first spectrum. All spectra are therefore read at the first spectrum's
                    // bin indices.
                    this.list.Clear();
                    for (int i = 0; i < first.Count; i++)
                    {
                        list.Add(
                        new DefaultScalarPoint(
                            first[i].X,
                            MeasurementValue.InvalidValue,
                            MeasurementValue.InvalidValue,
                            MeasurementValue.InvalidValue));
                    }
                    int count = 0;

                    foreach (IScalarData spectrum in spectra)
                    {
                        // Timestamps are converted to Unix time and compared against the inclusive
                        // window bounds.
                        if (
                            (NorsaVex.CompassCore.DataCollectorFacade.DataModel.UnixTime.FromDateTime(spectrum.TimeStamp) >= from) &&
                            (NorsaVex.CompassCore.DataCollectorFacade.DataModel.UnixTime.FromDateTime(spectrum.TimeStamp) <= to))
                        {
                            // The first spectrum inside the window sets the metadata. Later ones
                            // keep the earliest start, the latest end, the lowest Rpm and the
                            // highest MaxRpm.
                            if (count == 0)
                            {
                                this.data.TimeStamp = spectrum.TimeStamp;
                                this.data.LastTimeStamp = spectrum.LastTimeStamp;
                                this.data.Rpm = spectrum.Rpm;
                                this.data.MaxRpm = spectrum.MaxRpm;
                            }
                            else
                            {
                                this.data.TimeStamp = data.TimeStamp < spectrum.TimeStamp ? data.TimeStamp : spectrum.TimeStamp;
                                this.data.LastTimeStamp = this.data.LastTimeStamp > spectrum.LastTimeStamp ? this.data.LastTimeStamp : spectrum.LastTimeStamp;
                                this.data.Rpm = Math.Min(this.data.Rpm, spectrum.Rpm);
                                this.data.MaxRpm = Math.Max(this.data.MaxRpm, spectrum.MaxRpm);
                            }

                            // In each bin the running value becomes MeasurementValue.Min of itself
                            // and this spectrum's YMax. The result is written to YMax, YMin and
                            // YLast alike, so bin values 3, 5 and 4 across three spectra leave 3.
                            for (int i = 0; i < first.Count; i++)
                            {
                                ((NorsaVex.Compass.DataModel.DefaultScalarPoint)this.list[i]).YMax =
                                ((NorsaVex.Compass.DataModel.DefaultScalarPoint)this.list[i]).YMin =
                                ((NorsaVex.Compass.DataModel.DefaultScalarPoint)this.list[i]).YLast =
                                NorsaVex.Compass.DataModel.MeasurementValue.Min(
                                ((NorsaVex.Compass.DataModel.DefaultScalarPoint)this.list[i]).YMax,
                                spectrum[i].YMax);
                            }
                            ++count;
                        }
                    }
                    this.data.List = list;
                    // Resolution and CPB offset come from the first spectrum in the list, even
                    // when it lies outside the window.
                    this.data.XResolution = first.XResolution;
                    this.data.CPBOffset = first.CPBOffset;
                    return this.data;
                }
                else
                {
                    return new EmptyCollection();
                }
            }
        }

        public MinholdSpectrum(
            double from,
            double to,
            IScalarDataList spectra)
            : base(from, to, spectra)
        {
        }
    }
}
