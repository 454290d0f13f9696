namespace NorsaVex.Common.Formula
{
    /// <summary>
    /// A place in the formula text: line and column, both counted from 1.
    /// </summary>
    public class Position
    {
        private readonly int line;
        private readonly int column;

        public Position(int line, int column)
        {
            this.line = line;
            this.column = column;
        }

        public int Line { get { return line; } }

        public int Column { get { return column; } }

        public override string ToString()
        {
            return "line " + line + ", column " + column;
        }
    }
}
