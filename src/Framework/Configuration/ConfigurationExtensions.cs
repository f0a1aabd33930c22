/*
 * Finds the replacement rule for a resolved member and turns a rule's type name into a chain of
 * type specs. FindMatch scans the rules in order. ParseType returns the innermost type, with each
 * enclosing type reachable through DeclaringType.
 */
using System.Collections.Generic;
using System.Linq;

namespace APIUpdater.Framework.Configuration
{
    public static class ConfigurationExtensions
    {
        public static MemberReferenceReplacementConfig FindMatch(this IEnumerable<MemberReferenceReplacementConfig> replacements, MemberReferenceSpec member)
        {
            // The first rule whose source matches wins, so rule order decides overlaps; null when
            // none matches.
            return replacements.FirstOrDefault(replacement => replacement.Source.Matches(member));
        }

        /// <summary>
        /// Reads a type name such as Namespace.Outer/Inner; arrays and by-ref types (System.Int32[],
        /// System.Int32&amp;) are read as their element type.
        /// </summary>
        public static TypeReferenceSpec ParseType(this string typeName)
        {
            // "System.Int32[,]" trims to "System.Int32"; "A.B.Outer/Inner" splits into "A.B.Outer"
            // and "Inner".
            var names = typeName.TrimEnd('[', ']', ',', '&').Split('/');
            var lastDot = names[0].LastIndexOf('.');
            // Without a dot the namespace is null (global) and lastDot + 1 is 0, so the whole name
            // is kept.
            var @namespace = lastDot < 0 ? null : names[0].Substring(0, lastDot);
            names[0] = names[0].Substring(lastDot + 1);

            TypeReferenceSpec type = null;
            // Every nesting level gets the same namespace, which TypeReferenceSpec.Matches
            // compares at each declaring level.
            foreach (var name in names)
                type = new TypeReferenceSpec(null, @namespace, name) { DeclaringType = type };
            return type;
        }
    }
}
