using System;

namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    /// <summary>
    /// This enumeration defines the run mode of the setup rule.
    /// </summary>
    public enum XTSetupRuleRunMode : int
    {
        /// <summary>
        /// Interactive is 0, so the default value of this type is Interactive.
        /// </summary>
        Interactive = 0,
        Always = 1,
    }

    /// <summary>
    /// This enumeration defines the possible elements to which the function line can be 
    /// bound to, or watched upon.
    /// </summary>
    public enum XTElementProperty : int
    {
        /// <summary>
        /// None is 0 and stands for "not applicable". The members after it are numbered in order
        /// from 1. Inserting or reordering members shifts every later number, which breaks any
        /// value stored as an int.
        /// </summary>
        None = 0,      // ### Not Applicable ###

        Active,        // for Machine, Plant, Module, Channel, PrimaryMeasurement, AdaptedMeasurement, CMM, SMM and CMM_SPT_Deviation
        Visible,
        HierVisible,   // for Machine, Plant, Module, Channel, PrimaryMeasurement, AdaptedMeasurement, CMM and SMM
        ResVisible,    // for Machine, Plant, Module, Channel, PrimaryMeasurement, AdaptedMeasurement, CMM and SMM
        ChannelType,   // for Module
        VC6000Only,    // for Module
        MeasurementType, // for PrimaryMeasurement

        Assigned,      // for OPCServer, VC6000Parameters and VimParameters
        /// <summary>
        /// Index is never used alone. A change of index triggers an action only if the item is
        /// still visible after the change.
        /// </summary>
        Index,         // is always followed by a .Visible or .HierVisible and changes in the index trigger an action only if the result of the window is visible after the index change
    }

    /// <summary>
    /// This enumeration defines the triggerable element properties.
    /// </summary>
    public enum XTParameterProperty : int
    {
        /// <summary>
        /// None is 0. The members after it are numbered in order from Val = 1 to Exists = 12, so
        /// add new ones only at the end.
        /// </summary>
        None = 0,      // ### Not Applicable ###
        
        Val,           // for all parameters
        Unit,          // for all parameters
        LookupName,    // for all parameters
        LookupId,      // for all parameters
        Min,           // for all parameters
        Max,           // for all parameters
        Quantity,      // for all parameters
        Enabled,       // for all parameters
        Displayed,     // for all parameters
        ErrorCode,     // for all parameters
        Supported,     // sets the board supported

        /// <summary>
        /// Exists lets a rule test for a parameter that may be missing instead of failing on it.
        /// </summary>
        Exists,        // Is used to test whether a parameter object exists. For example, if the OPC parameter 
                       // does not exist, this property will return false, and can be used to suppress exceptions if required.
    }
}
