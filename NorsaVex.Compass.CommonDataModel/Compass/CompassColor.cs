/*
 * Gives the client's named colours as static read-only properties, each set once when the class is
 * first used. Color is a struct, so every caller gets its own copy and cannot change the shared
 * values.
 */
using System.Drawing;

namespace NorsaVex.Compass
{
    /// <summary>The colours of the Compass client: alarm states and the series colours C1..C10 of plots.</summary>
    public class CompassColor
    {
        public static Color Alert { get; } = Color.Yellow;
        public static Color Brown { get; } = Color.Brown;
        public static Color C1 { get; } = Color.Blue;
        public static Color C10 { get; } = Color.Gray;
        public static Color C2 { get; } = Color.Red;
        public static Color C3 { get; } = Color.Green;
        public static Color C4 { get; } = Color.DarkOrange;
        public static Color C5 { get; } = Color.Magenta;
        public static Color C6 { get; } = Color.Cyan;
        /// <summary>
        /// C7 and Brown are the same colour, as are C2 and Danger, and C3 and Green, so a plot
        /// series can match a state colour.
        /// </summary>
        public static Color C7 { get; } = Color.Brown;
        public static Color C8 { get; } = Color.Olive;
        public static Color C9 { get; } = Color.Purple;
        public static Color Danger { get; } = Color.Red;
        public static Color DarkBlue { get; } = Color.DarkBlue;
        public static Color DarkGreen { get; } = Color.DarkGreen;
        /// <summary>
        /// FromArgb with three arguments gives an opaque colour made of those red, green and blue
        /// parts.
        /// </summary>
        public static Color DarkGreyBlue { get; } = Color.FromArgb(64, 72, 96);
        public static Color DarkRed { get; } = Color.DarkRed;
        public static Color DarkSlateBlue { get; } = Color.DarkSlateBlue;
        public static Color Green { get; } = Color.Green;
        public static Color LightBrown { get; } = Color.FromArgb(205, 170, 125);
        public static Color LightGreen { get; } = Color.LightGreen;
        public static Color Nok { get; } = Color.LightCoral;
        public static Color Ok { get; } = Color.LimeGreen;
        public static Color SlateBlue { get; } = Color.SlateBlue;
    }
}
