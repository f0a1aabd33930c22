namespace APIUpdater.Framework.Configuration
{
    public static class ScriptUpdatingConstants
    {
        /// <summary>
        /// The engine's class that string-based calls are routed through when their type is not
        /// known.
        /// </summary>
        public static class RuntimeHelperClass
        {
            public const string FullName = "UnityEngineInternal.APIUpdaterRuntimeServices";
        }
    }
}
