/*
 * Reports a parameter difference as one warning that names the machine state taken from the
 * parameter's owning CLSMM.
 */
namespace NorsaVex.Compass.Setup.DataModel
{
    public class StateBitDeviceComparer : BaseDeviceComparer
    {
        public override ComparisonResult[] GetOpcDifferences(CLParameterBase parameter)
        {
            CLSMM owner = parameter.Owner as CLSMM;
            var machineStateName = string.Empty;

            // When the owner is missing or not a CLSMM, the problem is only logged for debugging,
            // and the warning is still returned with an empty state name.
            if (owner == null)
            {
                BaseException e = new BaseException(string.Format("Owner of parameter {0} is missing or is not a SM.", parameter));
                ErrorHandler.GetInstance().Debug(e);
            }
            else
            {
                machineStateName = owner.GetMachineStateName(parameter);
            }

            return new [] {new ComparisonResult(parameter, new Validation.XLMessage(Validation.XTMessageType.Warning,
                                                        CLTextRepository.Instance.GetTextFormatString("Difference.DifferentMachineStateLimits", machineStateName)))};
        }
    }
}
