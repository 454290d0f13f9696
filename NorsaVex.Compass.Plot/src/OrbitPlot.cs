/*
 * Extends a scalar plot with a second vertical axis so that an orbit can be drawn from two
 * channels. The inherited axis serves the Y channel, and a separate field holds the X-channel axis
 * together with the X channel's own manual-scale flag and limits. Clone builds a copy that keeps
 * both channel axes and the plot's display, range and scale settings.
 */
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;
using NorsaVex.Compass.PlotInternals;
using NorsaVex.Compass.Plot.Displays;
using NorsaVex.Compass.Plot.Common;
using NorsaVex.Compass.WebServiceDef.PlotServer;

namespace NorsaVex.Compass.Plot
{
    public class OrbitPlot : ScalarPlot, IOrbitPlot
    {

        /// <summary>
        /// Axis for the X channel; the Y channel uses the inherited yaxis field, and both come in
        /// through the constructor.
        /// </summary>
        private IYaxis yaxisXChannel;
        private bool xChManualOverride = false;
        /// <summary>
        /// The manual override starts off, and both X-channel limits start at 1 until a caller sets
        /// them.
        /// </summary>
        private double xChScaleMax = 1;
        private double xChScaleMin = 1;

        public OrbitPlot(IScalarData data, IYaxis axisX, IYaxis yaxisXChannel)
            : base(data, axisX)
        {
            this.yaxisXChannel = yaxisXChannel;
        }

        public IYaxis YaxisYChannel
        {
            get
            {
                return yaxis;
            }
            set
            {
                this.yaxis = value;
            }
        }
        public IYaxis YaxisXChannel
        {
            get
            {
                return yaxisXChannel;
            }
            set
            {
                this.yaxisXChannel = value;
            }
        }

        /// <summary>
        /// The getter chooses between the two channel axes, while the setter goes to the base
        /// property.
        /// </summary>
        public override IYaxis Axis
        {
            get
            {
                // Returns the X-channel axis only when the Y-channel range lies strictly inside
                // it. For example, Y 0..5 with X -1..6 gives X, while Y 0..5 with X 0..6 or X
                // -1..4 gives Y.
                if (yaxis.Size.Max < yaxisXChannel.Size.Max && yaxis.Size.Min > yaxisXChannel.Size.Min)
                {
                    return yaxisXChannel;
                }
                return yaxis;
            }
            set
            {
                base.Axis = value;
            }
        }
        
        public bool XChManualOverride
        {
            get
            {
                return xChManualOverride;
            }
            set
            {
                xChManualOverride = value;
            }
        }

        public double XChScaleMax
        {
            get
            {
                return xChScaleMax;
            }
            set
            {
                xChScaleMax = value;
            }
        }

        public double XChScaleMin
        {
            get
            {
                return xChScaleMin;
            }
            set
            {
                xChScaleMin = value;
            }
        }

        public new OrbitPlot Clone()
	    {
            DualTime data = null;
            if(this.Data is DualTime){
                data = ((DualTime)this.Data).Clone();
            }
            // Each channel keeps its own axis, and the X-channel
            // manual scale settings are not copied. Data that is not a DualTime gives a clone with
            // null data.
            OrbitPlot plot = new OrbitPlot(data, this.YaxisYChannel, this.YaxisXChannel);
            // Besides data and axes, the copy takes the displayable flag, limits, snapshot and
            // limit flags, reference plot, range and scale of this plot.
            plot.Displayable = this.Displayable;
            plot.Limits = this.Limits;
            plot.ShowLimits = this.ShowLimits;
            plot.ShowSnapShot = this.ShowSnapShot;
            plot.RefPlot = this.RefPlot;

            plot.RangeMin = this.RangeMin;
            plot.RangeMax = this.RangeMax;

            plot.ScaleMin = this.ScaleMin;
            plot.ScaleMax = this.ScaleMax;

            return plot;
	    }
    }
}
