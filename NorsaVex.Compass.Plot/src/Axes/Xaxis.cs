/*
 * Base x-axis for plots: it holds the point count, label settings and measurement options, and
 * supplies defaults that subclasses override for specific axis kinds. Most members are plain
 * field-backed get/set pairs. LabelStep and PointsPerSpectrumPin are computed from plotpoints,
 * reductionFactor and spectrumPins on every read, so changing those fields changes them at once.
 * Here the label methods return a blank or an empty list and UnitText is empty, so a bare Xaxis
 * yields an unlabelled axis.
 */
using System.Collections.Generic;
using System.Collections;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.CompassCore.DataCollectorFacade.DataModel;

namespace NorsaVex.Compass.Plot.Axes
{
    public class Xaxis : IXaxis
    {
        /// <summary>
        /// Starts with no reduction and a negative pin count, which PointsPerSpectrumPin treats as
        /// unset. firstLabelX is seeded from the virtual FirstLabel, so a subclass override is used
        /// here even though the subclass constructor body has not run yet.
        /// </summary>
        public Xaxis(int plotPoints)
        {
            plotpoints = plotPoints;
            reductionFactor = 1;
            spectrumPins = -1; // intentionally, so that the upper level does not crash
            firstLabelX = FirstLabel;
        }

        protected string captiontext;
        /// <summary>
        /// The getter reports UnitText, so the caption follows the unit text of the concrete axis;
        /// the setter only stores into captiontext.
        /// </summary>
        public string CaptionText
        {
            get
            {
                return this.UnitText;
            }
            set
            {
                captiontext = value;
            }
        }

        protected bool HZratherthanCPM;
        public bool HZRatherThanCPM
        {
            get
            {
                return HZratherthanCPM;
            }
            set
            {
                HZratherthanCPM = value;
            }
        }

        protected string unittext;
        public virtual string UnitText
        {
            get
            {
                return "";
            }
            set
            {
                unittext = value;
            }
        }

        protected string physicalParameter;
        public virtual string PhysicalParameter
        {
            get
            {
                return physicalParameter;
            }
            set
            {
                physicalParameter = value;
            }
        }

        protected int plotpoints;
        public int PlotPoints
        {
            get
            {
                return plotpoints;
            }
            set
            {
                plotpoints = value;
            }
        }

        public virtual int FirstLabel
        {
            get
            {
                // Note: in the standard case, the labeling does not start a 0 Hz
                return 1;
            }
        }

        protected int firstLabelX;

        public virtual int FirstLabelX
        {
            get { return firstLabelX; }
            set { firstLabelX = value; }
        }

        /// <summary>
        /// Uses integer division before widening to double: 405 points give 405 / 10 = 40, then 40
        /// / 1 = 40. A reductionFactor of 0 throws DivideByZeroException.
        /// </summary>
        public virtual double LabelStep
        {
            get
            {
                return plotpoints / LabelsOnAxis / reductionFactor;
            }
        }

        /// <summary>
        /// Divisor in LabelStep, so an override changes the step without overriding LabelStep
        /// itself.
        /// </summary>
        public virtual int LabelsOnAxis
        {
            get
            {
                return 10;
            }
        }

        /// <summary>
        /// Divides the label step; the constructor sets 1, and it must stay non-zero for LabelStep.
        /// </summary>
        protected int reductionFactor;
        public int ReductionFactor
        {
            get
            {
                return reductionFactor;
            }
            set
            {
                reductionFactor = value;
            }
        }

        protected double expansionFactot;

        protected Xtype id;
        public Xtype Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        protected IYaxis yAxisHorizontal;
        public IYaxis YAxisHorizontal
        {
            get
            {
                return yAxisHorizontal;
            }
            set
            {
                yAxisHorizontal = value;
            }
        }

        public virtual string GetXLabel(double xData)
        {
            return " ";
        }

        public virtual IList GetXLabels(IScalarData data)
        {
            return new ArrayList();
        }

        /// <summary>
        /// Zero here; XaxisCPB overrides it and uses it as the spacing between labels in plot
        /// points.
        /// </summary>
        public virtual double LogFactor
        {
            get { return 0f; }
        }

        protected int startIndex;
        public virtual int StartIndex
        {
            get
            {
                return startIndex;
            }
            set
            {
                startIndex = value;
            }
        }

        /// <summary>
        /// Base defaults for MaxIndex and Steps; XaxisCPB replaces both with lookups by Id.
        /// </summary>
        public virtual int MaxIndex
        {
            get
            {
                return 0;
            }
        }

        public virtual int Steps
        {
            get
            {
                return 2;
            }
        }

        protected int spectrumPins;
        public virtual int SpectrumPins
        {
            get
            {
                return spectrumPins;
            }
            set
            {
                spectrumPins = value;
            }
        }

        /// <summary>
        /// Returns 2 while spectrumPins is zero or negative, including the -1 set by the
        /// constructor. Otherwise it uses integer division: 800 points over 16 pins give 50, and
        /// 810 points give 50 as well.
        /// </summary>
        public virtual int PointsPerSpectrumPin
        {
            get
            {
                if (spectrumPins <= 0) { return 2; }
                return plotpoints / spectrumPins;
            }
        }

        public virtual short LabelAngle
        {
            get { return 0; }
        }
    }
}
