/*
 * Declares eight rule lists that updaters read. They are IList, so a provider fills them by adding
 * to them, as RulesConfigurationProvider does while it parses.
 */
using System.Collections.Generic;

namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// The API changes an update applies, one list for each kind of change.
    /// </summary>
    public interface IConfigurationProvider
    {
        IList<MoveToNamespaceConfig> MoveToNamespace { get; }

        IList<TypeReplacementConfig> TypesToReplace { get; }

        /// <summary>
        /// FindMatch over this list returns the first matching rule, so the order of the list
        /// decides which rule applies.
        /// </summary>
        IList<MemberReferenceReplacementConfig> MemberReferencesToReplace { get; }

        IList<MethodRetargetConfig> MethodRetargets { get; }

        IList<ComponentPropertyReplacementConfig> PropertiesToReplace { get; }

        IList<StringBasedMethodReplacerConfig> StringBasedMethodsToReplace { get; }

        IList<MemberReferenceRemovalConfig> MemberReferencesToRemove { get; }

        IList<MethodSignatureChangeConfig> MethodSignatureChanges { get; }
    }
}
