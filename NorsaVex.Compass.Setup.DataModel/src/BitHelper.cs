/*
 * Stores a four-valued limit per state slot in an int, with bits 0–9 meaning active and bits 10–19
 * meaning inactive. A bitmask picks one slot by holding one bit in each half, for example 0x401
 * for slot 0. LimitToBits writes a limit through such a mask and BitsToLimit reads it back.
 * IsLimitSet builds on BitsToLimit, ShiftStateBits closes a gap left by a removed slot, and
 * CheckBitmask tests that a mask names one slot in both halves.
 */
using System;

namespace NorsaVex.Compass.Setup.DataModel
{
    public static class BitHelper
    {
        /// <summary>
        /// Bits 0–9 hold the active flag of up to ten slots.
        /// </summary>
        private const int LowBitMask  = 0x3FF;
        /// <summary>
        /// Bits 10–19 hold the inactive flag of the same slots, ten positions higher.
        /// </summary>
        private const int HighBitMask = 0x3FF<<10;
        /// <summary>
        /// All 20 bits set, so BitsToLimit reads every slot as Ignore.
        /// </summary>
        public const int DisabledBits = 0xFFFFF;
        /// <summary>
        /// No bits set, so every slot reads as DontCare.
        /// </summary>
        public const int DefaultStateBits = 0;

        /// <summary>
        /// Is limit set in bitmask located in bits.
        /// </summary>
        /// <param name="bitmask">Bitmask</param>
        /// <param name="bits">Value</param>
        /// <returns>Returns if limit is set in value.</returns>
        public static bool IsLimitSet(int bitmask, int bits)
        {
            // True only when exactly one half is set; Ignore (both) and DontCare (neither) count
            // as not set.
            var limit = BitsToLimit(bitmask, bits);
            return limit == EMachineStateLimit.Active || limit == EMachineStateLimit.Inactive;
        }

        /// <summary>
        /// Only bits under bitmask change, and other slots keep their values. Example with bitmask
        /// 0x401 and Active: bit 0 is set and bit 10 is cleared.
        /// </summary>
        public static void LimitToBits(int bitmask, ref int bits, EMachineStateLimit limit)
        {
            var high = bitmask & HighBitMask;
            var low = bitmask & LowBitMask;
            switch (limit)
            {
                case EMachineStateLimit.Ignore:
                    bits |= high;
                    bits |= low;
                    break;
                case EMachineStateLimit.DontCare:
                    bits &= ~high;
                    bits &= ~low;
                    break;
                case EMachineStateLimit.Inactive:
                    bits |= high;
                    bits &= ~low;
                    break;
                case EMachineStateLimit.Active:
                    bits |= low;
                    bits &= ~high;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("limit");
            }
        }

        /// <summary>
        /// Inverse of LimitToBits: high bit only gives Inactive, low bit only gives Active, both
        /// give Ignore, neither gives DontCare. Masking with both constants keeps the values within
        /// bits 0–19, so the "&gt; 0" tests never see a negative number.
        /// </summary>
        public static EMachineStateLimit BitsToLimit(int bitmask, int bits)
        {
            var masked = bits & bitmask;
            var inactive = (masked & HighBitMask) > 0;
            var active = (masked & LowBitMask) > 0;

            if (inactive && active)
            {
                return EMachineStateLimit.Ignore;
            }
            else if (inactive)
            {
                return EMachineStateLimit.Inactive;
            }
            else if (active)
            {
                return EMachineStateLimit.Active;
            }
            else
            {
                return EMachineStateLimit.DontCare;
            }
        }

        /// <summary>
        /// Shifts values by one slot, starting on indicated index and counting downwards.
        /// </summary>
        public static int ShiftStateBits(int startShiftingIndex, int bits)
        {
            // Sums 2^0..2^index, giving 2^(index+1)-1, a mask of bits 0..index.
            var activeShifters = 0;
            for(var i = 0; i <= startShiftingIndex; i++)
            {
                activeShifters += (int)Math.Pow(2, i);
            }

            // Bits above index move down one place. Bits below index stay, and the old bit at
            // index is overwritten.
            var activeDontShifters = ~activeShifters;
            // After this shift the kept mask covers bits 0..index-1.
            activeShifters >>= 1;

            //01 01 / 11 11 / 10 10 / 00 00
            var high = bits & HighBitMask;
            var low = bits & LowBitMask;

            // Here << binds tighter than &, so the mask is shifted into the high half before it is
            // applied.
            var highShiftSkip = high & activeDontShifters << 10;
            var lowShiftSkip = low & activeDontShifters;

            var highShift = high & activeShifters << 10;
            var lowShift = low & activeShifters;

            //xx 01 / xx 11 / xx 10 / xx 00
            highShiftSkip >>= 1;
            lowShiftSkip >>= 1;

            // The four parts cover disjoint bits, so adding them equals OR-ing them. Example with
            // index 2 and low 0b1101: kept part is 1, shifted part is 8>>1=4, result 0b101.
            return highShiftSkip + highShift + lowShiftSkip + lowShift;
        }

        /// <summary>
        /// Requires exactly one low bit and one high bit, with the high bit ten places above. For
        /// example 0x401 passes, while 0x402 fails the digit check.
        /// </summary>
        private static void CheckBitmask(int bitmask)
        {
            var low = LowBitMask & bitmask;
            var high = HighBitMask & bitmask;

            int lowDigit;
            if (!IsPowerOf2(low, out lowDigit))
            {
                throw new Exception(string.Format("Low bits in bit mask {0} are not set correctly", bitmask));
            }
            int highDigit;
            if (!IsPowerOf2(high, out highDigit))
            {
                throw new Exception(string.Format("High bits in bit mask {0} are not set correctly", bitmask));
            }
            if(lowDigit+10 != highDigit)
            {
                throw new Exception(string.Format("High and low bits in bit mask {0} do not address the same digit", bitmask));
            }
        }

        private static bool IsPowerOf2(int bitmask, out int digit)
        {
            // A zero part gives negative infinity here, and the subtraction below is then NaN, so
            // zero is rejected.
            var log = Math.Log(bitmask, 2);
            if (log - Math.Floor(log) == 0)
            {
                digit = (int)log;
                return true;
            }

            digit = -1;
            return false;
        }
    }
}
