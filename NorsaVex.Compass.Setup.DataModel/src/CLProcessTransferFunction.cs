/*
 * CLProcessTransferFunction keeps a channel's two-point transfer function, Input1/Output1 and
 * Input2/Output2, consistent with its Sensitivity and its measurement's Offset after one of these
 * parameters changes. Execute finds the channel and measurement from the changed parameter's owner
 * and stops unless every needed parameter exists and Input1 is enabled. Depending on the changed
 * parameter's name, it recomputes the outputs from sensitivity and offset using y = x / sens *
 * 1000 + offset, or recomputes sensitivity and offset from the two points. Values are written back
 * only to physical parameters, and a second element on the channel gets the same offset.
 */
namespace NorsaVex.Compass.Setup.DataModel
{
    public class CLProcessTransferFunction
    {
        /// <summary>
        /// Always returns 0, including when it returns early because parameters are missing.
        /// </summary>
        public static int Execute(CLParameterBase param)
        {
            CLElementBase channel = null;
            CLElementBase meas = null;

            // When the channel owns the changed parameter, the first element in its ElementList is
            // treated as the measurement.
            if (param.Owner is CLChannel)
            {
                channel = param.Owner as CLChannel;
                meas = channel.ElementList[0] as CLElementBase;
            }
            // When a measurement owns the parameter, its own owner is taken as the channel; with
            // any other owner, both stay null and HasAllParameters stops the run.
            if (param.Owner is CLPrimaryMeasurement)
            {
                channel = param.Owner.Owner as CLChannel;
                meas = param.Owner as CLPrimaryMeasurement;
            }

            if (!HasAllParameters(channel, meas))
                return 0;

            double x1 = channel.ParameterList[EChannelParameterNames.Transfer_Input1].D;
            double x2 = channel.ParameterList[EChannelParameterNames.Transfer_Input2].D;
            double y1 = channel.ParameterList[EChannelParameterNames.Transfer_Output1].D;
            double y2 = channel.ParameterList[EChannelParameterNames.Transfer_Output2].D;
            double sens = channel.ParameterList[EChannelParameterNames.Sensitivity].D;
            double offset;
            // For an Offset change, the changed parameter's own value is used instead of the one
            // read through meas.
            if (param.Name == EChannelParameterNames.Offset.ToString())
            {
                offset = param.D;
            }
            else
            {
                offset = meas.ParameterList[EChannelParameterNames.Offset].D;
            }

            if (param.Name == EChannelParameterNames.Transfer_Input1.ToString() ||
                param.Name == EChannelParameterNames.SensitivityUnit.ToString())
            {
                // Example: sens 2, offset 1, x1 4 gives y1 = 4 / 2 * 1000 + 1 = 2001; a
                // SensitivityUnit change also recomputes Output2 in the next block.
                calculateY1(sens, offset, x1, x2, out y1, y2);
                SetParameterD(channel.ParameterList[EChannelParameterNames.Transfer_Output1], y1);
            }
            
            if (param.Name == EChannelParameterNames.Transfer_Input2.ToString() ||
                param.Name == EChannelParameterNames.SensitivityUnit.ToString())
            {
                calculateY2(sens, offset, x1, x2, y1, out y2);
                SetParameterD(channel.ParameterList[EChannelParameterNames.Transfer_Output2], y2);
            }

            if (param.Name == EChannelParameterNames.Transfer_Output1.ToString() ||
                param.Name == EChannelParameterNames.Transfer_Output2.ToString())
            {
                // Example: x1 0, x2 10, y1 0, y2 5000 gives sens = 10 / 5000 * 1000 = 2 and offset
                // = 0 - 0 / 2 * 1000 = 0, which maps x2 back to 5000.
                calculateSensAndOffset(out sens, out offset, x1, x2, y1, y2);
                SetParameterD(channel.ParameterList[EChannelParameterNames.Sensitivity], sens);
                SetParameterD(meas.ParameterList[EChannelParameterNames.Offset], offset);
                // A second element sharing the channel gets the same offset, so both stay on one
                // line. With a single element in ElementList nothing is copied.
                if (channel.ElementList.Count > 1 && channel.ElementList[1] is CLElementBase
                    && (channel.ElementList[1] as CLElementBase).ParameterList[EChannelParameterNames.Offset] != null)
                {
                    SetParameterD((channel.ElementList[1] as CLElementBase).ParameterList[EChannelParameterNames.Offset], offset);
                }
            }
            if (param.Name == EChannelParameterNames.Sensitivity.ToString() ||
                param.Name == EChannelParameterNames.Offset.ToString())
            {
                // Both outputs are rebuilt from the new sensitivity or offset so that the two
                // points stay on the line.
                calculateY1(sens, offset, x1, x2, out y1, y2);
                calculateY2(sens, offset, x1, x2, y1, out y2);
                SetParameterD(channel.ParameterList[EChannelParameterNames.Transfer_Output1], y1);
                SetParameterD(channel.ParameterList[EChannelParameterNames.Transfer_Output2], y2);
                if (channel.ElementList.Count > 1 && channel.ElementList[1] is CLElementBase
                    && (channel.ElementList[1] as CLElementBase).ParameterList[EChannelParameterNames.Offset] != null)
                {
                    // The offset is copied to whichever of the first two elements did not own the
                    // changed parameter.
                    if (param.Owner == channel.ElementList[1])
                    {
                        SetParameterD((channel.ElementList[0] as CLElementBase).ParameterList[EChannelParameterNames.Offset], offset);
                    }
                    else
                    {
                        SetParameterD((channel.ElementList[1] as CLElementBase).ParameterList[EChannelParameterNames.Offset], offset);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// True only if channel and meas are both present, all five channel parameters and the
        /// measurement Offset exist, and Input1 is enabled; a disabled Input1 turns off every
        /// recalculation.
        /// </summary>
        private static bool HasAllParameters(CLElementBase channel, CLElementBase meas)
        {
            if (channel == null || meas == null)
                return false;
            if (channel.ParameterList[EChannelParameterNames.Transfer_Input1] == null ||
                channel.ParameterList[EChannelParameterNames.Transfer_Input2] == null ||
                channel.ParameterList[EChannelParameterNames.Transfer_Output1] == null ||
                channel.ParameterList[EChannelParameterNames.Transfer_Output2] == null ||
                channel.ParameterList[EChannelParameterNames.Sensitivity] == null ||
                meas.ParameterList[EChannelParameterNames.Offset] == null)
                return false;
            if (!channel.ParameterList[EChannelParameterNames.Transfer_Input1].IsEnabled)
                return false;
            return true;
        }

        /// <summary>
        /// Parameters that are not CLPhysicalParameter keep their old value without any error.
        /// </summary>
        private static void SetParameterD(CLParameterBase param, double val)
        {
            if (param is CLPhysicalParameter)
                param.D = val;
        }

        /// <summary>
        /// Only x1 is used; x2 and y2 are unused inputs here.
        /// </summary>
        private static void calculateY1(double sens, double offset, double x1, double x2, out double y1, double y2)
        {
            y1 = x1 / sens * 1000 + offset;
            
        }

        private static void calculateY2(double sens, double offset, double x1, double x2, double y1, out double y2)
        {
            y2 = x2 / sens * 1000 + offset;
        }

        /// <summary>
        /// Sensitivity is the input span per output span times 1000, and the offset is whatever
        /// puts point 1 on the line.
        /// </summary>
        private static void calculateSensAndOffset(out double sens, out double offset, double x1, double x2, double y1, double y2)
        {
            sens = (x2 - x1) / (y2 - y1) * 1000;
            offset = y1 - x1 / sens * 1000;
        }
    }
}
