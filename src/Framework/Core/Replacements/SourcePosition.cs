namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// A character's place in a text, line and column both counted from 1.
    /// </summary>
    public class SourcePosition
    {
        public SourcePosition(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; private set; }

        public int Column { get; private set; }
    }
}
