/*
 * Pairs a measurement number with a MeasurementType built from the state, name, extension,
 * continuity and node line passed to the constructor, and formats them for display.
 */
using System;

using NorsaVex.Compass.WebServiceDef.LogViewService;

namespace NorsaVex.Compass.DataModel
{
    public class MeasurementId
    {
        private readonly int no;
        private readonly MeasurementType type;

        internal MeasurementId(int no, WebServiceDef.LogViewService.MachineState machineState, WebServiceDef.LogViewService.MeasName measName, MonExt monExt, bool cont, NodeLine nodeLine)
        {
            this.no = no;
            type = new MeasurementType(machineState, measName, monExt, cont, nodeLine);
        }

        public MeasurementType Type
        {
            get
            {
                return type;
            }

        }

        public int No
        {
            get
            {
                return no;
            }
        }

        public override string ToString()
        {
            // Any number of zero or below prints as "-". Example: no = 3 prints "3 " followed by
            // the type's own text.
            return no <= 0? "-": (no + " " + type);
        }
    }
}
