namespace APIUpdater.Framework.Configuration
{
    public class MemberReferenceReplacementConfig : UpdateConfig<MemberReferenceSpec>
    {
        public MemberReferenceSpec Target { get; set; }

        /// <summary>
        /// True when only the member's name changes: the target names no other declaring type.
        /// </summary>
        public bool IsSimpleNameReplacement()
        {
            return Target.DeclaringType == null || Target.DeclaringType.Matches(Source.DeclaringType);
        }
    }
}
