using System;

namespace NorsaVex.CMM.Common
{
    /// <summary>
    /// Extension form of EnumTextAttribute.GetText.
    /// </summary>
    public static class EnumTextExtensions
    {
        /// <summary>The EnumText of the enum item; null when it has none.</summary>
        public static string GetText(this Enum enValue)
        {
            return EnumTextAttribute.GetText(enValue);
        }
    }
}
