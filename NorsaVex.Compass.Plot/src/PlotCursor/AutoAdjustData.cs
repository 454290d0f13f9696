using System;
using System.Collections;
using System.Text.RegularExpressions;
using NorsaVex.Compass.Plot.Displays;

namespace NorsaVex.Compass.Plot.PlotCursor
{
    /// <summary>
    /// Class to contain information about autoadjust of a cursor.
    /// </summary>
    public class AutoAdjustData
    {
        //For now, we only support autoadjust in x-direction.
        public bool On { get { return _on; } }
        /// <summary>
        /// Step is the bin spacing used for the neighbour lookups at X plus and minus Step; the
        /// factory passes the axis resolution.
        /// </summary>
        public double Step { get { return _step; } }

        //Each cursor has its own _AutoAdjustedRms value
        public double AutoAdjustedRms { get { return _AutoAdjustedRms; } }

        public AutoAdjustData(bool on, double step)
        {
            _on = on;
            _step = step;
            _AutoAdjustedRms = -1; //Negative RMS does not exist, set -1 to indicate its not been used
        }

        private bool _on;
        private double _step;
        //The RMS for adjusted cursor frequency
        private double _AutoAdjustedRms;

        /// <summary>
        /// Auto adjust the cursor to the local rms max.
        /// Cursor position X is modified.
        /// </summary>
        /// <param name="disp">The underlying display.</param>
        /// <param name="X"> Cursor position. </param>
        /// <returns>True if cursor should be adjusted.</returns>
        public bool AutoAdjust(Display disp, ref double X)
        {
            bool bret = false;
            // Both bounds are strict, so a cursor sitting exactly on XFrom or XTo is never
            // adjusted and the stored RMS keeps its old value.
            if (disp.GetXvalue(X) < disp.XTo && disp.GetXvalue(X) > disp.XFrom)
            {
                SortedList slResult = disp.GetOverlayValues(disp.GetXvalue(X)); //All yvalues associated with X                
                // The readout text starts with the number, so the first whitespace-separated token
                // is parsed as the amplitude.
                double rms = Convert.ToDouble(Regex.Split(((CursorString)slResult.GetByIndex(0)).text, "\\s")[0]);
                slResult = disp.GetOverlayValues(disp.GetXvalue(X) + Step);
                double rmsPlus = Convert.ToDouble(Regex.Split(((CursorString)slResult.GetByIndex(0)).text, "\\s")[0]);
                slResult = disp.GetOverlayValues(disp.GetXvalue(X) - Step);
                double rmsMinus = Convert.ToDouble(Regex.Split(((CursorString)slResult.GetByIndex(0)).text, "\\s")[0]);

                //Adjusting by comparing -WU, 0 and WU values. 
                slResult = disp.GetOverlayValuesWU(disp.GetXvalue(X));
                // ExtractRms returns -1 for an invalid value, so a negative factor below marks a
                // neighbour that could not be read.
                double tachRms = ExtractRms(slResult); //TRMS is measured in Tach max. In plot we call this rms.
                slResult = disp.GetOverlayValuesWU(disp.GetXvalue(X) + Step);
                double tachRmsPlus = ExtractRms(slResult);
                slResult = disp.GetOverlayValuesWU(disp.GetXvalue(X) - Step);
                double tachRmsMinus = ExtractRms(slResult);

                //If select within no overlap. No need to adjust
                if ((tachRms * tachRmsPlus * tachRmsMinus) >= 0) //Select between two sides of peak.
                {
                    // The larger neighbour sets the side of the true peak; sign is +1 for the
                    // right and -1 for the left.
                    double tachRmsAdjacent = (tachRmsPlus > tachRmsMinus) ? tachRmsPlus : tachRmsMinus;
                    double rmsAdjacent = (tachRmsPlus > tachRmsMinus) ? (rmsPlus) : (rmsMinus);
                    double rms2nd = (rmsAdjacent > rms) ? rmsAdjacent : rms;
                    int sign = (tachRmsPlus > tachRmsMinus) ? 1 : -1;

                    //Calc delta freq
                    double deltadB = 20 * Math.Abs(Math.Log10(tachRms / tachRmsAdjacent));
                    /*Only use this adjustment if difference is within 6 db, where bessel formula has its max accuracy
                     * It is additional check that fundamental peak is made of two close harmonic peaks, without any 
                     * junctions*/
                    if (deltadB <= 6)
                    {
                        // For a deltadB of 0 the ratio is 1 and deltaFreq = Step * (2 - 1) / (1 +
                        // 1) = Step / 2, so the peak sits halfway between the bins. For 6 dB the
                        // ratio is about 2, which gives a shift of 0.
                        double deltaFreq = Step * (((2 - Math.Pow(10, deltadB / 20)) / (1 + Math.Pow(10, deltadB / 20))));
                        
                        //Refresh cursor position 
                        X = disp.GetXIndexFromValue(disp.GetXvalue(X) + sign * ((rmsAdjacent > rms) ? (Step - deltaFreq) : deltaFreq));

                        //Calc rms bessel for DAI format                        
                        double nBarInterval = ((deltaFreq) / Step);
                        //Correct rms by Bessel function
                        _AutoAdjustedRms = (nBarInterval == 0) ? rms :
                            rms2nd * ((1 - Math.Pow(nBarInterval, 2)) * (Math.PI * nBarInterval) 
                            / (Math.Sin(Math.PI * nBarInterval)));
                        // True means X now holds the moved index and AutoAdjustedRms holds the
                        // Bessel-corrected amplitude.
                        bret = true;                        
                    }
                    else
                    { 
                        // When the difference exceeds 6 dB the amplitude at X is kept unchanged.
                        _AutoAdjustedRms = rms;
                        bret = false; 
                    }
                }
                else
                {
                    _AutoAdjustedRms = rms;
                    bret = false;
                }
            }
            return bret;
        }
        
        /// <summary>
        /// Extract rms from sortedlist contains overlays.
        /// </summary> 
        private double ExtractRms(SortedList yval)
        {
            double rms = -1;
            // A value containing ";" is treated as invalid as well as the localized invalid text,
            // and both give -1.
            if (yval.GetByIndex(0).ToString() != TextRepository.Instance.GetText("Plot.InvalidValue.Text")
                && !(yval.GetByIndex(0).ToString().Contains(";"))) //Filter out invalid value.
                rms = Convert.ToDouble(yval.GetByIndex(0));
            return rms;
        }
    }
}
