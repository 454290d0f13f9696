/*
 * Colour and text of one cursor readout line.
 */
namespace NorsaVex.Compass.Plot
{
    using System.Drawing;

    public struct CursorString
    {
        public Color col;
        public string text;
    }
}
