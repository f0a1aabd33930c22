namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// A deprecated component property, replaced by GetComponent of PropertyType.
    /// </summary>
    public class ComponentPropertyReplacementConfig : UpdateConfig<MemberReferenceSpec>
    {
        /// <summary>
        /// The component's type name as it is to be written, e.g. Rigidbody.
        /// </summary>
        public string PropertyType { get; set; }
    }
}
