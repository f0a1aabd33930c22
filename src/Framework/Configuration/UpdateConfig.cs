namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// What every configured change has: the reference it applies to.
    /// </summary>
    public abstract class UpdateConfig<TSource>
    {
        public TSource Source { get; set; }

        /// <summary>
        /// Asks for another pass over the sources once this change is applied.
        /// </summary>
        public bool ForceUpdateRound { get; set; }
    }
}
