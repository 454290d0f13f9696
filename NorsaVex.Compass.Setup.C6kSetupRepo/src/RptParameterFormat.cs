/*
 * Names the report parameter formats as an enum whose members take consecutive integer values.
 */
namespace NorsaVex.Compass.Setup.C6k_SetupReport
{
    public enum RptParameterFormat
    {
        /// <summary>
        /// Zero is also the default of an unset field, and later members count up by one, so
        /// Caption is 1.
        /// </summary>
        None = 0,
        Caption,
        Value,
        CaptionValue,
        CaptionBlock,
        Caption1Value,
        Caption2Values,
        Caption5Values,
        Caption8Values,
        Line2Captions,
        Line3Captions,
        Line6Captions,
        Line9Captions,
        Line2Values,
        State5Captions,
        State5Ranges,
        State5Binaries,
        State8Captions,
        State8Ranges,
        State8Binaries,
        OpcMapping,
        MachineStateTitle,
        MachineStateTitleCVM,
        MachineStateSync,
        MachineStateSyncCVM,
        MachineStateAsync,
        /// <summary>
        /// Values follow declaration order, so inserting a member earlier renumbers every later
        /// one; this last member is 26.
        /// </summary>
        MachineStateAsyncCVM
    }
}
