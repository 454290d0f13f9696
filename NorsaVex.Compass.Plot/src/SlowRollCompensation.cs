using System.Collections;
using System.Collections.Generic;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// Applies the slow-roll compensation of the plot settings to the vector plots of a plot table:
    /// with compensation on, each vector magnitude and phase plot shows the data less the slow-roll
    /// vector (computed by CompensatedVectorCalculator); with it off, the original data again.
    /// </summary>
    public class SlowRollCompensation
    {
        private readonly Hashtable plotArray;
        private readonly PlotModel settings;
        private readonly Dictionary<object, IScalarData> originals = new Dictionary<object, IScalarData>();
        private readonly Dictionary<object, IScalarData> compensated = new Dictionary<object, IScalarData>();

        public SlowRollCompensation(Hashtable plotArray, PlotModel settings)
        {
            this.plotArray = plotArray;
            this.settings = settings;
        }

        public void AdjustDataAccordingToSlowRollSettings()
        {
            CompensatedVectorCalculator calculator = new CompensatedVectorCalculator(settings);
            List<ITreeElement> vectors = new List<ITreeElement>();
            foreach (DictionaryEntry entry in plotArray)
            {
                ITreeElement ele = entry.Key as ITreeElement;
                IScalarPlot plot = entry.Value as IScalarPlot;
                if (ele == null || plot == null || plot.Data == null ||
                    !(ele.Id.Measurement.Type.IsVectorMagnitude || ele.Id.Measurement.Type.IsVectorPhase))
                {
                    continue;
                }
                // Data handed in since the last call is the new original; otherwise the stored one.
                IScalarData shown;
                if (!compensated.TryGetValue(ele, out shown) || !ReferenceEquals(shown, plot.Data))
                {
                    originals[ele] = plot.Data;
                }
                vectors.Add(ele);
                calculator.SetOriginalData(ele, originals[ele]);
            }
            bool done = settings.SlowRollVectorCompensation && calculator.CalculateCompensatedData();
            foreach (ITreeElement ele in vectors)
            {
                IScalarPlot plot = (IScalarPlot)plotArray[ele];
                if (done)
                {
                    compensated[ele] = calculator.GetCompensatedData(ele);
                    plot.Data = compensated[ele];
                }
                else
                {
                    compensated.Remove(ele);
                    plot.Data = originals[ele];
                }
            }
        }
    }
}
