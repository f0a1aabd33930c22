namespace APIUpdater.Framework.Core.Replacements
{
    /// <summary>
    /// Records edits by positions of the original text; nothing is changed until they are applied.
    /// </summary>
    public interface IUpdateCollector<T>
    {
        SourceUpdate Replace(SourceRange range, string text);

        SourceUpdate Insert(SourcePosition position, string text);

        SourceUpdate Remove(SourceRange range);

        SourceUpdate Move(SourceRange range, SourcePosition destination);
    }
}
