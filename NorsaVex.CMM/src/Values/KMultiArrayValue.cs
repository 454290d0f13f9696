/*
 * Holds every channel of a multi-channel array value, together with the dimension of each channel
 * and the angles and rotation of a segmented measurement. ToArrayValue and ToDualArrayValue narrow
 * it to one or two channels for code that expects the plainer types. CopyTo copies each channel
 * array, so copies never share channel buffers.
 */
namespace NorsaVex.CMM.Values
{
    using System.Collections.Generic;
    using System.Linq;
    using NorsaVex.CMM.Common;
    using NorsaVex.CMM.SamDataTypes.Types;

    /// <summary>
    /// An array value holding the data of several channels, as the sample processor delivers it;
    /// NumericValue holds the first channel.
    /// </summary>
    [KTimeSave]
    public class KMultiArrayValue : KArrayValue
    {
        /// <summary>
        /// One array per channel, channel 0 first; nothing here keeps it in step with NumericValue,
        /// which the scaling block's Calculate does after scaling.
        /// </summary>
        public List<double[]> ChannelData = new List<double[]>();

        public List<EDimensions> ChannelDimensions = new List<EDimensions>();

        /// <summary>Angles of the poles of a segmented measurement.</summary>
        public double[] PoleAngles;

        /// <summary>Angles of the sensors of a segmented measurement.</summary>
        public double[] SensorAngles;

        public cvmWebService.RotationDirection RotationDirection;

        /// <summary>The first channel as an array value.</summary>
        public KArrayValue ToArrayValue()
        {
            var arrayValue = new KArrayValue();
            // base.CopyTo is KArrayValue's, so the new value gets the inherited fields,
            // NumericValue and Dimension, but none of the channel data.
            base.CopyTo(arrayValue);
            if (ChannelData.Count > 0)
            {
                arrayValue.NumericValue = (double[])ChannelData[0].Clone();
            }
            // The first channel's dimension is taken only when the value has no dimension of its
            // own.
            if (ChannelDimensions.Count > 0 && arrayValue.Dimension == EDimensions.Undefined)
            {
                arrayValue.Dimension = ChannelDimensions[0];
            }
            return arrayValue;
        }

        /// <summary>The first channel as NumericValue and the second as PhaseValue.</summary>
        public KDualArrayValue ToDualArrayValue()
        {
            var dualValue = new KDualArrayValue();
            // Unlike ToArrayValue, this does not fill the dimension from ChannelDimensions.
            base.CopyTo(dualValue);
            if (ChannelData.Count > 0)
            {
                dualValue.NumericValue = (double[])ChannelData[0].Clone();
            }
            // With a single channel, PhaseValue keeps its empty default.
            if (ChannelData.Count > 1)
            {
                dualValue.PhaseValue = (double[])ChannelData[1].Clone();
            }
            return dualValue;
        }

        public float[][] ChannelDataToFloatArray()
        {
            // Each sample is narrowed to float, so precision beyond about seven significant digits
            // is lost.
            return ChannelData.Select(channel => channel.Select(v => (float)v).ToArray()).ToArray();
        }

        public override string DumpValue()
        {
            return string.Format("Channels: {0} {1}", ChannelData.Count, base.DumpValue());
        }

        public override void CopyTo(KMeasurementValue obj)
        {
            base.CopyTo(obj);
            var multiValue = obj as KMultiArrayValue;
            if (multiValue == null)
            {
                return;
            }
            // Each channel array is cloned and the dimension list copied, so the target can be
            // changed without touching the source.
            multiValue.ChannelData = ChannelData.Select(channel => (double[])channel.Clone()).ToList();
            multiValue.ChannelDimensions = new List<EDimensions>(ChannelDimensions);
            multiValue.PoleAngles = PoleAngles == null ? null : (double[])PoleAngles.Clone();
            multiValue.SensorAngles = SensorAngles == null ? null : (double[])SensorAngles.Clone();
            multiValue.RotationDirection = RotationDirection;
        }

        public override object Clone()
        {
            var targetObj = new KMultiArrayValue();
            CopyTo(targetObj);
            return targetObj;
        }
    }
}
