/*
 * Writes one limit of a controlling measurement as a LogicalLimit or PhysicalLimit element of the
 * CMM configuration, tied to a register ID chosen by the caller. The limit's owner supplies both
 * the limit type and the measurement. Nothing is written when the type is None or when the
 * measurement has no CLModule among its owners.
 */
using NorsaVex.Compass.Setup.DataModel;
using NorsaVex.Compass.Setup.XmlTransmitter;
using NorsaVex.Compass.CommonDataModel;

namespace NorsaVex.Compass.Setup.Controller.CMMConnection
{
    public class CLMachineStateLimitHandler
    {
        #region Construction
        /// <summary>
        /// Limit to write. It must be set, through the constructor or the property, before
        /// OutputMachineStateLimit is called.
        /// </summary>
        protected CLMachineStateLimit _MachineStateLimit;

        public CLMachineStateLimitHandler(CLMachineStateLimit member)
        {
            _MachineStateLimit = member;
        }

        public CLMachineStateLimitHandler()
        {
        }
        #endregion

        #region Properties
        public CLMachineStateLimit MachineStateLimit
        {
            get
            {
                return _MachineStateLimit;
            }
            set
            {
                _MachineStateLimit = value;
            }
        }
        #endregion

        internal static readonly log4net.ILog TraceLogger = log4net.LogManager.GetLogger("CMMConfig");

        public void OutputMachineStateLimit(CLCMMConfig stream, int id)
        {
            // The owner is expected to be a CLControllingMeasurement; its MeasurementType decides
            // between the logical and physical forms.
            CLControllingMeasurement thvMeasurement = MachineStateLimit.Owner as CLControllingMeasurement;
            if (thvMeasurement.MeasurementType == EMeasurementLimitType.None)
            {
                return;
            }

            CLElementBase module = thvMeasurement.Measurement;
            // Climbs the Owner chain from the measurement until a CLModule is reached. If the
            // chain ends first, the limit is skipped without output.
            while (module != null &&  !(module is CLModule))
            {
                module = module.Owner as CLElementBase;
            }

            if (module == null)
            {
                return;
            }

            // Logic limits need a LogicState lookup parameter whose LookupId is exactly Active
            // (written as true) or Inactive (written as false); any other value throws
            // BaseException. A type that is neither Logic nor Physical writes nothing.
            if (thvMeasurement.MeasurementType == EMeasurementLimitType.Logic)
            {
                stream.StartTag("LogicalLimit", "RegisterID", id.ToString());
                CLLookupParameter param = MachineStateLimit.ParameterList[EOtherParameterNames.LogicState] as CLLookupParameter;
                if (param == null)
                {
                    throw new BaseException("No LogicState parameter for MachineStateLimit: " + MachineStateLimit.FullName);
                }

                if (param.LookupId == "Active")
                {
                    stream.AddTag("LogicState", "true");
                }
                else if (param.LookupId == "Inactive")
                {
                    stream.AddTag("LogicState", "false");
                }
                else
                {
                    throw new BaseException("Unknown LookupId for logic machine state limit: " + param.LookupId);
                }
                stream.EndTag();
            }
            else if (thvMeasurement.MeasurementType == EMeasurementLimitType.Physical)
            {
               // Both bound parameters must exist or a BaseException is thrown. Either one may
               // still be empty and is then left out, giving a one-sided or open range. Values
               // present are formatted with CLNumberFormatter.ToCMMString.
               CLPhysicalParameter upperLimit = 
                   MachineStateLimit.ParameterList[EMachineStateSetupNames.UpperLimit] as CLPhysicalParameter;
               CLPhysicalParameter lowerLimit = 
                   MachineStateLimit.ParameterList[EMachineStateSetupNames.LowerLimit] as CLPhysicalParameter;

               if (upperLimit == null)
               {
                    throw new BaseException("No upper limit parameter for MachineStateLimit: " + MachineStateLimit.FullName);
               }
               if (lowerLimit == null)
               {
                   throw new BaseException("No lower limit parameter for MachineStateLimit: " + MachineStateLimit.FullName);
               }

               stream.StartTag("PhysicalLimit", "RegisterID", id.ToString());
               // Is technically valid not to set the lower limit!
               if (!lowerLimit.IsEmpty)
               {
                   stream.AddTag("LowerLimit", CLNumberFormatter.ToCMMString(lowerLimit.D));
               }
               // Is technically valid not to set the upper limit!
               if (!upperLimit.IsEmpty)
               {
                   stream.AddTag("UpperLimit", CLNumberFormatter.ToCMMString(upperLimit.D));
               }
               stream.EndTag();
            }
        }
    }
}
