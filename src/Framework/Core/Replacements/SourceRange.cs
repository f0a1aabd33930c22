namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// The characters from Start to End, both included: End is the range's last character.
    /// </summary>
    public class SourceRange
    {
        public static readonly SourceRange InvalidRange = new SourceRange(0, 0, 0, 0);

        public SourceRange(SourcePosition start, SourcePosition end)
        {
            Start = start;
            End = end;
        }

        public SourceRange(int startLine, int startColumn, int endLine, int endColumn)
            : this(new SourcePosition(startLine, startColumn), new SourcePosition(endLine, endColumn))
        {
        }

        public SourcePosition Start { get; private set; }

        public SourcePosition End { get; private set; }

        public bool IsValid
        {
            get { return Start.Line > 0 && End.Line > 0; }
        }
    }
}
