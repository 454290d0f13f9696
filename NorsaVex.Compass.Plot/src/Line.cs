/*
 * Holds one ConstantYLineSetting as an ILine; the setting is assigned only in the constructor.
 */
namespace NorsaVex.Compass.Plot
{
    public class Line : ILine
    {
        public Line(ConstantYLineSetting linesettings)
        {
            this.setup = linesettings;
        }

        public ConstantYLineSetting setup { get; private set; }
    }
}
