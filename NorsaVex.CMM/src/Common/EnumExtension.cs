/*
 * Extension methods that test and edit flag enums by treating them as integers. Contains compares
 * through UInt32. Insert, Remove and Replace cast through object to int and back to T, so they
 * work only when the enum and T are int-based, and any failed cast is rethrown as an
 * ArgumentException naming T.
 */
using System;

namespace NorsaVex.CMM.Common
{
  public static class EnumExtension
  {
    // Test whether all given flags are set
    public

static bool       Contains <T>(this Enum input, T flags) {
              // Input 0b0110 with flags 0b0100 masks to 0b0100, equal to flags, so true; flags 0
              // always match.
              return (Convert.ToUInt32(input) & Convert.ToUInt32(flags)) == Convert.ToUInt32(flags);
}
    // Insert or add flags
    public static T Insert <T>(this Enum input, T flags) {
      try {
        return (T)(object) ((int) (object) input | (int) (object) flags);
      }
      catch (Exception ex) {
        throw new ArgumentException(String.Format("Could not edit value in Enum '{0}'.", typeof(T).Name), ex);
      }
    }

    // Remove a flag
    public static T Remove <T>(this Enum input, T flags) {
      try {
        return (T)(object) ((int) (object) input & ~ (int) (object) flags);
      }
      catch (Exception ex) {
        throw new ArgumentException(String.Format("Could not edit value in Enum '{0}'.", typeof(T).Name), ex);
      }
    }

    // Replace an existing flag
    public static T Replace <T>(this Enum input, T remove, T insert) {
      try {
        // Input 0b0110, remove 0b0010 and insert 0b1000 give 0b0100 | 0b1000 = 0b1100.
        return (T)(object) (((int) (object) input & ~ (int) (object) remove) | (int) (object) insert);
      }
      catch (Exception ex) {
        throw new ArgumentException(String.Format("Could not change value in Enum '{0}'.", typeof(T).Name), ex);
      }
    }
  } //end public static class EnumExtension

} // namespace NorsaVex.CMM.Common
