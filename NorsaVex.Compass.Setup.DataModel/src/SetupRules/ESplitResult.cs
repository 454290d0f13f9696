using System;
namespace NorsaVex.Compass.Setup.DataModel.SetupRules
{
    /// <summary>
    /// This enumeration defines the triggered element property mask.
    /// </summary>
    [Flags]
    public enum ESplitResult : int
    {
        /// <summary>
        /// The values are bit flags. Both equals Parameter | Property (1 | 2 = 3), and Element is a
        /// separate bit (4), so combine and test them with bitwise operators.
        /// </summary>
        None = 0,
        Parameter = 1,
        Property = 2,
        Both = 3,
        Element = 4,
    }
}
