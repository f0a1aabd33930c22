namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// A text that updates are applied on, with the way its positions map to offsets.
    /// </summary>
    public abstract class Document
    {
        public abstract string Text { get; }

        /// <summary>
        /// The offset in Text of the character at the 1-based line and column.
        /// </summary>
        public abstract int GetOffset(int line, int column);
    }
}
