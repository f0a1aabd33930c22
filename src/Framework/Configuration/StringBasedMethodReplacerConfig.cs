namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// A method taking a type's name as a string, replaced by its generic form.
    /// </summary>
    public class StringBasedMethodReplacerConfig : UpdateConfig<MemberReferenceSpec>
    {
    }
}
