/*
 * A pin variant whose positions must land on whole chart units. Except on multitach axes, moves go
 * by ReductionFactor, and SetValue snaps down to indices where (index + 1) is a multiple of
 * ReductionFactor. The inherited range and delegate step overloads also end in this SetValue, so
 * they follow the same grid.
 */
using System;
using ChartFX.WinForms;
using NorsaVex.Compass;
using NorsaVex.Compass.Plot;
using NorsaVex.Compass.Plot.PlotCursor;
using NorsaVex.Compass.DataModel.Plot;

namespace NorsaVex.Compass.Plot
{
    public class PhysicalPin3D : PhysicalPin
    {
        public PhysicalPin3D(Chart chart, IXaxis xAxis) : base(chart, xAxis) { }

        public override CursorEventArgs Step()
        {
            // Multitach axes keep the base spacing. All others, GroupNumber included, move by one
            // ReductionFactor.
            double val;
            switch (xAxis.Id)
            {
                case DataModel.Plot.Xtype.MultitachRpm:
                case DataModel.Plot.Xtype.MultitachTime:
                    return base.Step();
                default:
                    val = Value + xAxis.ReductionFactor;
                    break;
            }
            SetValue(val);
            return new CursorEventArgs(Value)
            { LeftDirection = false, MovedByKey = true, FastMove = false };
        }

        public override CursorEventArgs StepBack()
        {
            double val;
            switch (xAxis.Id)
            {
                case DataModel.Plot.Xtype.MultitachRpm:
                case DataModel.Plot.Xtype.MultitachTime:
                    return base.StepBack();
                default:
                    val = Value - xAxis.ReductionFactor;
                    break;
            }
            SetValue(val);
            return new CursorEventArgs(Value)
            { LeftDirection = true, MovedByKey = true, FastMove = false };
        }

        public override CursorEventArgs StepFast()
        {
            // Fast moves are five ReductionFactor units on every axis type, multitach included,
            // unlike Step and StepBack.
            double val = Value + xAxis.ReductionFactor * 5;
            SetValue(val);
            return new CursorEventArgs(Value)
            { LeftDirection = false, MovedByKey = true, FastMove = true };
        }

        public override CursorEventArgs StepBackFast()
        {
            double val = Value - xAxis.ReductionFactor * 5;
            SetValue(val);
            return new CursorEventArgs(Value)
            { LeftDirection = true, MovedByKey = true, FastMove = true };
        }

        public override void SetValue(double Val)
        {
            int min; int max; int dataval; double val;
            val = double.IsNaN(Val) ? val = 0 : val = Val;
            switch (xAxis.Id)
            {
                case DataModel.Plot.Xtype.MultitachRpm:
                case DataModel.Plot.Xtype.MultitachTime:
                    // Multitach axes snap exactly as in the base class, every Steps from
                    // StartIndex + Steps/2.
                    min = xAxis.StartIndex + xAxis.Steps / 2;
                    max = xAxis.StartIndex - (xAxis.Steps / 2) + xAxis.MaxIndex * xAxis.Steps;

                    int i = Convert.ToInt32(Math.Round((val - min) / xAxis.Steps));
                    dataval = min + (i * xAxis.Steps);
                    break;
                default:
                    dataval = Convert.ToInt32(val);
                    // Rounds down to the nearest index with remainder ReductionFactor - 1, which
                    // the Value setter turns into a whole chart value. With ReductionFactor 4, 9
                    // has remainder 1, loses 2 and becomes 7, stored as (7+1)/4 = 2. An index of
                    // 11 already has remainder 3 and stays.
                    dataval -= (dataval % xAxis.ReductionFactor == xAxis.ReductionFactor - 1) ? 0 : dataval % xAxis.ReductionFactor + 1;
                    min = xAxis.ReductionFactor - 1;
                    // This is the highest such index within PlotPoints: with 50 points and
                    // ReductionFactor 4 it is 50 - 2 - 1 = 47. The lowest is ReductionFactor - 1.
                    max = xAxis.PlotPoints - xAxis.PlotPoints % xAxis.ReductionFactor - 1;
                    break;
            }
            Value = dataval < min ? min : dataval > max ? max : dataval;
        }

    }

}
