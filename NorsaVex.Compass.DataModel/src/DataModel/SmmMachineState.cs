/*
 * Holds a module's current machine state index and timestamp, and resolves that index to a display
 * name by using a list of state definitions.
 */
using NorsaVex.Compass.CommonDataModel;
using System;
using System.Collections.Generic;

namespace NorsaVex.Compass.DataModel
{
    public class SmmMachineState
    {
        /// <summary>
        /// Returns the name of the first definition whose id equals MachinesStateIndex, or "-" when
        /// none match.
        /// </summary>
        public string MachineStateName
        {
            get
            {
                foreach (var ms in MachineStates)
                {
                    if (ms.MachineStateId == MachinesStateIndex)
                    {
                        return ms.MachineStateName;
                    }
                }
                return "-";
            }
        }
        public int MachinesStateIndex { get; set; }
        public DateTime TimeStamp { get; set; }
        public List<MachineStateDefinition> MachineStates { get; set; }
    }
}
