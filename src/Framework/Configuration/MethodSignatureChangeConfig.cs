using System.Collections.Generic;

namespace APIUpdater.Framework.Configuration
{
    public class MethodSignatureChangeConfig : UpdateConfig<MemberReferenceSpec>
    {
        /// <summary>
        /// The indices of the arguments removed from each call.
        /// </summary>
        public IList<int> Removals { get; set; }
    }
}
