namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// A method whose calls are removed, their side effects kept.
    /// </summary>
    public class MemberReferenceRemovalConfig : UpdateConfig<MemberReferenceSpec>
    {
    }
}
