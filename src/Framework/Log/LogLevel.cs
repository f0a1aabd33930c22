namespace APIUpdater.Framework.Log
{
    /// <summary>
    /// From the most to the least important: a listener writes its own level and those above it.
    /// </summary>
    public enum LogLevel
    {
        Error,
        Warning,
        Progress,
        Verbose
    }
}
