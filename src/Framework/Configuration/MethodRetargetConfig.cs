namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// A method moved to the type of one of its arguments: that argument becomes the receiver.
    /// </summary>
    public class MethodRetargetConfig : MemberReferenceReplacementConfig
    {
        public int ArgumentToReplace { get; set; }

        public override string ToString()
        {
            return $"{Source} -> {Target} (argument {ArgumentToReplace})";
        }
    }
}
