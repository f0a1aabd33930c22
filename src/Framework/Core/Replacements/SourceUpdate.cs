namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// One recorded edit: a replace or remove has a Range, an insert a Destination, a move both.
    /// </summary>
    public class SourceUpdate
    {
        public SourceUpdate(SourceRange range, SourcePosition destination, string text)
        {
            Range = range;
            Destination = destination;
            Text = text;
            InclusiveRange = true;
        }

        public SourceRange Range { get; private set; }

        public SourcePosition Destination { get; private set; }

        /// <summary>
        /// The text written; null for a move.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// For a move: true cuts up to End included and leaves inserts on the range's edges where
        /// they are; false stops before End and takes the inserts at Start and End along.
        /// </summary>
        public bool InclusiveRange { get; set; }
    }
}
