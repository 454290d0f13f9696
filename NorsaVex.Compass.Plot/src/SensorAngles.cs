using System;
using NorsaVex.Compass.DataModel;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot
{
    /// <summary>
    /// The mounting angles of the two probes of a plot, chosen by the plot's rotation setting:
    /// none (0 and 90), the angles of the setup, or the manual angle of the X probe with the Y
    /// probe 90 degrees from it. The setup's angles run counterclockwise from the horizontal (as
    /// the profile plot draws them); the orbit and shaft centreline drivers draw the first list
    /// of a pair on the vertical axis, so their angles run clockwise from the top and a setup
    /// angle a is handed to them as 90 - a.
    /// </summary>
    public class SensorAngles
    {
        private readonly PlotModel settings;
        private readonly PlotPhysicals physicals;

        public SensorAngles(PlotModel settings) : this(settings, null) { }

        public SensorAngles(PlotModel settings, PlotPhysicals physicals)
        {
            this.settings = settings;
            this.physicals = physicals;
        }

        public PhysicalsProvider GetBasicProvider()
        {
            return physicals == null ? null : physicals.PhysicalsX;
        }

        public bool SetupAnglesAvailable()
        {
            return physicals != null && physicals.PhysicalsX != null && physicals.PhysicalsX.Physicals != null
                   && physicals.PhysicalsY != null && physicals.PhysicalsY.Physicals != null;
        }

        public bool TryGetSensorAngles(out double angle1, out double angle2)
        {
            angle1 = 0;
            angle2 = 90;
            if (settings == null)
            {
                return false;
            }
            switch (settings.OrbitRotationAngleType)
            {
                case PlotModel.OrbitRotationType.SetupAngle:
                    if (!SetupAnglesAvailable())
                    {
                        return false;
                    }
                    angle1 = 90 - physicals.PhysicalsX.Physicals.SensorAngle;
                    angle2 = 90 - physicals.PhysicalsY.Physicals.SensorAngle;
                    return true;
                case PlotModel.OrbitRotationType.Manual:
                    angle1 = settings.XAngle;
                    angle2 = settings.XAngle + 90;
                    return true;
            }
            return true;
        }

        /// <summary>
        /// The setup angles of the probes that are loaded, X first; null while none is.
        /// </summary>
        public double[] TryGetSensorAngles()
        {
            if (physicals == null || physicals.PhysicalsX == null || physicals.PhysicalsX.Physicals == null)
            {
                return null;
            }
            if (physicals.PhysicalsY == null || physicals.PhysicalsY.Physicals == null)
            {
                return new[] { physicals.PhysicalsX.Physicals.SensorAngle };
            }
            return new[] { physicals.PhysicalsX.Physicals.SensorAngle, physicals.PhysicalsY.Physicals.SensorAngle };
        }

        /// <summary>
        /// Brings both angles into 0..360 so that the sensor markers sit at their positions.
        /// </summary>
        public void FixSclSensorAngles(ref double angle1, ref double angle2)
        {
            angle1 = ((angle1 % 360) + 360) % 360;
            angle2 = ((angle2 % 360) + 360) % 360;
        }
    }
}
