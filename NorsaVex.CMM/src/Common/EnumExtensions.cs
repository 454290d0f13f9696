using System;

namespace NorsaVex.CMM.Common
{
    /// <summary>
    /// Provides Enumeration functions that are not a build in part of the .Net Framework (in this version).
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Checks if Enum contains flags.
        /// </summary>
        /// <typeparam name="T">An enum.</typeparam>
        /// <param name="input">Input enum.</param>
        /// <param name="flags">Flag enum(s) to check.</param>    
        public static bool Contains<T>(this Enum input, T flags)
        {
            // Convert.ToUInt32 throws OverflowException for negative underlying values, so flag
            // enums with the sign bit set cannot be checked here.
            uint _input = Convert.ToUInt32(input);

            uint _flags = Convert.ToUInt32(flags);

            // All bits of flags must be set; a zero flags value therefore always yields true.
            return (_input & _flags) == _flags;
        }

        /// <summary>
        /// Inserts new Enum mappings into the flag set represented in the input.
        /// </summary>
        /// <typeparam name="T">An enum.</typeparam>
        /// <param name="input">Input enum.</param>
        /// <param name="flags">Flag enum(s) to insert into input enum flag set.</param>        
        public static T Insert<T>(this Enum input, T flags)
        {
            try
            {
                // Unboxing to int only succeeds when the enum's underlying type is int; byte, long
                // or uint enums throw InvalidCastException and end up in the ArgumentException
                // below.
                int _input = (int)(object)input;
                int _flags = (int)(object)flags;
                // The boxed int is cast to T, so T must itself be an int-based enum or int,
                // otherwise the cast fails.
                return (T)(object)(_input | _flags);
            }
            catch (Exception exception)
            {
                throw new ArgumentException(string.Format("Could not edit value in Enum '{0}'.", typeof(T).Name), exception);
            }
        }

        /// <summary>
        /// Removes flags from the Enum flag set represented in the input.
        /// </summary>
        /// <typeparam name="T">An enum.</typeparam>
        /// <param name="input">Input enum.</param>
        /// <param name="flags">Flags set the flag bits to 0 in the input.</param>        
        public static T Remove<T>(this Enum input, T flags)
        {
            try
            {
                int _input = (int)(object)input;
                int _flags = (int)(object)flags;
                // Clears every bit set in flags; bits in flags that are not set in input are
                // ignored.
                return (T)(object)(_input & ~_flags);
            }
            catch (Exception exception)
            {
                throw new ArgumentException(string.Format("Could not edit value in Enum '{0}'.", typeof(T).Name), exception);
            }
        }

        /// <summary>
        /// Replaces flags from the Enum flag set represented in the input.
        /// </summary>
        /// <typeparam name="T">An enum.</typeparam>
        /// <param name="input">Input enum.</param>
        /// <param name="remove">Flags set the flag bits to 0 in the input.</param>
        /// <param name="insert">Flags set the flag bits to 1 in the input.</param>
        public static T Replace<T>(this Enum input, T remove, T insert)
        {
            try
            {
                int _input = (int)(object)input;
                int _remove = (int)(object)remove;
                int _insert = (int)(object)insert;
                // Removal happens before insertion, so a bit present in both remove and insert
                // ends up set.
                return (T)(object)((_input & ~_remove) | _insert);
            }
            catch (Exception exception)
            {
                throw new ArgumentException(string.Format("Could not change value in Enum '{0}'.", typeof(T).Name), exception);
            }
        }
    }
}
