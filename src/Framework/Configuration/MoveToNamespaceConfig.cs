namespace APIUpdater.Framework.Configuration
{
    public class MoveToNamespaceConfig : UpdateConfig<TypeReferenceSpec>
    {
        /// <summary>
        /// The namespace the type moved to.
        /// </summary>
        public string Target { get; set; }
    }
}
