/*
 * Commands that add and remove a primary measurement in a channel, each keeping what its Undo and
 * Redo need. The create command builds the measurement from the layout that
 * Ctrl.LayoutFileProvider returns for a type name and inserts it at a 1-based setup number. The
 * delete command reads the owning channel and the position from the measurement itself when it
 * runs.
 */
using System;

using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;

namespace NorsaVex.Compass.Setup.Controller.Commander.Commands
{
    public class CLCreateImexMeasurementCommand : CLCommandBase
    {
        CLChannel Channel;
        string MeasurementType;
        CLPrimaryMeasurement Measurement; // the worker
        int SetupNumber;

        public CLCreateImexMeasurementCommand(CLChannel channel, string measurementType, int setupNumber)
        {
            Channel = channel;
            MeasurementType = measurementType;
            SetupNumber = setupNumber;
        }

        public override int Execute()
        {
            try
            {
                // If there is no layout for the type name, Execute returns -1 before anything is
                // inserted.
                XLSetupBase setup = Ctrl.LayoutFileProvider.GetPrimMeasLayout(MeasurementType);
                if (setup == null)
                {
                    return -1;
                }

                Measurement = CLXmlSetup.CreateElement(setup) as CLPrimaryMeasurement;
                Measurement.IsLoaded = true;
                // Setup numbers are 1-based while Insert takes a position, so setup number 3 goes
                // to position 2.
                Channel.Insert(SetupNumber - 1, Measurement);
            }
            catch (Exception e)
            {
                ErrorHandler.GetInstance().Error("CreateImexMeasurementCommand", e);
            }
            return 0;
        }

        public CLPrimaryMeasurement CreatedMeasurement
        {
            get
            {
                return Measurement;
            }
        }

        public override int Undo()
        {
            // Stores the current Index rather than the 1-based setup number, so Redo inserts there
            // without subtracting one.
            SetupNumber = Measurement.Index;
            Channel.Remove(Measurement);
            return 0;
        }

        public override int Redo()
        {
            Channel.Insert(SetupNumber, Measurement);
            return 0;
        }
    }

    public class CLDeleteImexMeasurementCommand : CLCommandBase
    {
        CLChannel Channel;
        CLPrimaryMeasurement Measurement; // the worker
        int Index = -1; // backup

        public CLDeleteImexMeasurementCommand(CLPrimaryMeasurement measurement)
        {
            Measurement = measurement;
        }

        public override int Execute()
        {
            Index = Measurement.Index;
            // Channel is taken from Owner when the command runs, so Undo can put the measurement
            // back into the same channel at the recorded Index.
            Channel = Measurement.Owner as CLChannel;
            Channel.Remove(Measurement);

            return 0;
        }

        public override int Undo()
        {
            Channel.Insert(Index, Measurement);

            return 0;
        }

        public override int Redo()
        {
            return Execute();
        }
    }
}
