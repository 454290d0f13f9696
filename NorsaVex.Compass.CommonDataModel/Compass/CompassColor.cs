using System.Drawing;

namespace NorsaVex.Compass
{
    /// <summary>The colours of the Compass client: alarm states and the series colours C1..C10 of plots.</summary>
    public static class CompassColor
    {
        public static readonly Color Alert = Color.Yellow;
        public static readonly Color Brown = Color.Brown;
        public static readonly Color C1 = Color.Blue;
        public static readonly Color C10 = Color.Gray;
        public static readonly Color C2 = Color.Red;
        public static readonly Color C3 = Color.Green;
        public static readonly Color C4 = Color.DarkOrange;
        public static readonly Color C5 = Color.Magenta;
        public static readonly Color C6 = Color.Cyan;
        public static readonly Color C7 = Color.Brown;
        public static readonly Color C8 = Color.Olive;
        public static readonly Color C9 = Color.Purple;
        public static readonly Color Danger = Color.Red;
        public static readonly Color DarkBlue = Color.DarkBlue;
        public static readonly Color DarkGreen = Color.DarkGreen;
        public static readonly Color DarkGreyBlue = Color.FromArgb(64, 72, 96);
        public static readonly Color DarkRed = Color.DarkRed;
        public static readonly Color DarkSlateBlue = Color.DarkSlateBlue;
        public static readonly Color Green = Color.Green;
        public static readonly Color LightBrown = Color.FromArgb(205, 170, 125);
        public static readonly Color LightGreen = Color.LightGreen;
        public static readonly Color Nok = Color.LightCoral;
        public static readonly Color Ok = Color.LimeGreen;
        public static readonly Color SlateBlue = Color.SlateBlue;
    }
}
