/*
 * Builds spectrum alarm limits from reference spectra and checks that they are in order.
 * GetSmearAndOffsetLimits computes each enabled level with SmearAndOffsetOneLimit, which applies a
 * linear offset and a dB gain to the reference. With a nonzero smearing factor, that method also
 * spreads each bin's value to unclaimed neighbours, visiting bins in Sorter's order from the most
 * extreme reference: highest first for upper levels, lowest first for lower ones.
 * GetConsistentLimits then uses LimitValidator to require highHigh > high > low > lowLow in every
 * bin.
 */
namespace NorsaVex.Compass.Plot
{
    using System;
    using System.Collections;
    using NorsaVex.Compass.DataModel;
    using NorsaVex.Compass.SetupInterface;
    using NorsaVex.Compass.WebServiceDef.PlotServer;

    public class SmearNOff
    {
        /// <summary>
        ///  Creates the smeared limits according to the given reference.
        /// </summary>
        /// <param name="refhigh"> is the reference value for highhigh and high</param>
        /// <param name="reflow"> is the reference value for lowlow and low</param>
        /// <returns> the smeared limits according to the given reference</returns>
        public SpectrumLimits GetSmearAndOffsetLimits(float[] refhigh, float[] reflow, LimitsParameter dh, LimitsParameter ah, LimitsParameter al, LimitsParameter dl)
        {
            // The arguments come in the order dh, ah, al, dl: dh and ah fill highHigh and high
            // from refhigh, and dl and al fill lowLow and low from reflow. Disabled levels stay
            // unassigned, and only refhigh is stored as the reference.
            var limit = new SpectrumLimits();
            limit.@ref = refhigh;
            if (dh.Enable)
            {
                limit.highHigh = SmearAndOffsetOneLimit(dh.SmearingFactor, dh.Offset, dh.LogOffset, refhigh, true);
            }
            if (ah.Enable)
            {
                limit.high = SmearAndOffsetOneLimit(ah.SmearingFactor, ah.Offset, ah.LogOffset, refhigh, true);
            }
            if (dl.Enable)
            {
                limit.lowLow = SmearAndOffsetOneLimit(dl.SmearingFactor, dl.Offset, dl.LogOffset, reflow, false);
            }
            if (al.Enable)
            {
                limit.low = SmearAndOffsetOneLimit(al.SmearingFactor, al.Offset, al.LogOffset, reflow, false);
            }
            return limit;
        }

        public bool GetConsistentLimits(SpectrumLimits plotlimits, LimitsParameter dangerhigh, LimitsParameter alerthigh, LimitsParameter alertlow, LimitsParameter dangerlow)
        {
            // Each enabled level's array must be at least as long as the reference. Disabled
            // levels are passed as InvalidValue, and the method returns false at the first bin
            // that fails.
            for (int i = 0; i < plotlimits.@ref.Length; i++)
            {
                LimitValidator testvalidator = new LimitValidator(new ScalarLimits() { @ref = plotlimits.@ref[i], highHigh = dangerhigh.Enable ? plotlimits.highHigh[i] : (float)MeasurementValue.InvalidValue, high = alerthigh.Enable ? plotlimits.high[i] : (float)MeasurementValue.InvalidValue, low = alertlow.Enable ? plotlimits.low[i] : (float)MeasurementValue.InvalidValue, lowLow = dangerlow.Enable ? plotlimits.lowLow[i] : (float)MeasurementValue.InvalidValue });
                if (!testvalidator.Valid)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares two indices by the reference values they point to: descending when HighSmear is
        /// set, ascending otherwise.
        /// </summary>
        private class Sorter : IComparer
        {
            private float[] listToSort;
            private bool HighSmear = true;
            internal Sorter(float[] list, bool highsmear)
            {
                this.listToSort = list;
                this.HighSmear = highsmear;
            }

            public int Compare(object x, object y)
            {
                float a = this.listToSort[(int)x];
                float b = this.listToSort[(int)y];
                if (a == b)
                {
                    return 0;
                }
                if (a > b)
                {
                    if (this.HighSmear)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }
                if (this.HighSmear)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
        }

        private class LimitValidator
        {
            private ScalarLimits limit;
            public LimitValidator(ScalarLimits limitvalue)
            {
                this.limit = limitvalue;
            }

            public bool Valid
            {
                get
                {
                    MeasurementValue hh = new MeasurementValue(this.limit.highHigh);
                    MeasurementValue h = new MeasurementValue(this.limit.high);
                    MeasurementValue l = new MeasurementValue(this.limit.low);
                    MeasurementValue ll = new MeasurementValue(this.limit.lowLow);
                    MeasurementValue r = new MeasurementValue(this.limit.@ref);
                    // All three comparisons are strict, so two equal adjacent levels make the bin
                    // invalid.
                    return ((hh > h) && (h > l) && (l > ll));
                }
            }
        }

        /// <summary>
        /// Each limit is (reference + offset) * 10^(dBOffset/20); for example, reference 2, offset
        /// 1 and dBOffset 6 give 3 * 1.995, about 5.99. Invalid reference values are copied through
        /// unchanged.
        /// </summary>
        private float[] SmearAndOffsetOneLimit(int smearFactor, float offset, float dBOffset, float[] reference, bool HighSmear)
        {
            float[] newLimits = new float[reference.Length];
            int[] sortedIndex = new int[reference.Length];
            int[] smearIndex = new int[reference.Length];
            if (smearFactor == 0)
            {
                for (int i = 0; i < reference.Length; i++)
                {
                    newLimits[i] = new MeasurementValue(reference[i]).Invalid ? reference[i] : (reference[i] + offset) * (float)System.Math.Pow(10d, dBOffset / 20f);
                }
            }
            else
            {
                int restfactor = 0;
                int index;
                int writeindex;
                for (int i = 0; i < reference.Length; i++)
                {
                    sortedIndex[i] = i;
                    smearIndex[i] = i;
                }
                ArrayList sortArray = new ArrayList(sortedIndex);

                // ArrayList.Sort boxes the indices, which is why Compare casts both objects back
                // to int before looking up their reference values.
                sortArray.Sort(new Sorter(reference, HighSmear));
                sortedIndex = (int[])sortArray.ToArray(typeof(int));
                for (int i = 0; i < reference.Length; i++)
                {
                    index = sortedIndex[i];
                    // Each bin in the window index-smearFactor..index+smearFactor that is still
                    // unclaimed takes this bin's limit. For example, reference [1,5,2] with factor
                    // 1 on an upper level visits bin 1 first, writes f(5) into all three bins, and
                    // stops.
                    for (int step = -smearFactor; step <= smearFactor; step++)
                    {
                        if ((i + step) > (reference.Length - 1))
                        {
                            break;
                        }
                        if (((step + index) >= 0) && ((step + index) <= (reference.Length - 1)))
                        {
                            if (smearIndex[step + index] > -1)
                            {
                                writeindex = smearIndex[step + index];
                                // restfactor counts claimed bins; once every bin is claimed,
                                // setting i to the length ends the outer loop.
                                restfactor++;
                                if (restfactor > (reference.Length - 1))
                                {
                                    i = reference.Length;
                                }
                                newLimits[writeindex] = new MeasurementValue(reference[index]).Invalid ? reference[index] : (reference[index] + offset) * (float)System.Math.Pow(10d, dBOffset / 20f);
                                // flag from index of reference,indicates refe index has been used
                                smearIndex[writeindex] = -1;
                            }
                        }
                    }
                }
            }
            // Every bin is written: the early break only triggers for positive steps, so a bin
            // that no neighbour claimed is written at step zero of its own visit.
            return newLimits;
        }
    }
}
