/*
 * Parses rule text line by line into the eight lists. The constructor trims each line, skips blank
 * and '#' lines, and turns a trailing '!' into the force flag. It then splits the rest on
 * whitespace and hands the parts to Add. Add dispatches on the first word, checks the part count
 * with Expect and builds a config, reading types with ParseType and members with ParseMember. A
 * FormatException from these steps is rethrown with the file name, the 1-based line number and the
 * line text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// Reads the API changes from a rules file: one rule a line, '#' starting a comment line and a
    /// trailing '!' asking for another pass once the rule is applied.
    /// <code>
    /// namespace   &lt;type&gt;   &lt;target namespace&gt;
    /// type        &lt;type&gt;   &lt;type&gt;
    /// member      &lt;member&gt; &lt;member&gt;
    /// retarget    &lt;method&gt; &lt;method&gt; &lt;argument index&gt;
    /// property    &lt;member&gt; &lt;type name as it is to be written&gt;
    /// stringbased &lt;method&gt;
    /// remove      &lt;method&gt;
    /// signature   &lt;method&gt; &lt;argument index&gt;[,&lt;argument index&gt;...]
    /// </code>
    /// A type is written Namespace.Name (Namespace.Outer/Inner when nested), a member
    /// &lt;type&gt;::Name and a method &lt;type&gt;::Name(P1,P2).
    /// </summary>
    public class RulesConfigurationProvider : IConfigurationProvider
    {
        public RulesConfigurationProvider(string fileName, string rules)
        {
            // Only '\n' splits lines; a '\r' left by CRLF endings is removed by the Trim below.
            var lines = rules.Split('\n');
            for (var index = 0; index < lines.Length; index++)
            {
                var line = lines[index].Trim();
                // Only a line whose first non-blank character is '#' is skipped; a '#' after a
                // rule stays part of it.
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                try
                {
                    // A null separator splits on any whitespace, and RemoveEmptyEntries merges
                    // runs of blanks. A parameter list must therefore hold no spaces: "M(A, B)"
                    // would become two parts.
                    Add(line.TrimEnd('!').Split((char[]) null, StringSplitOptions.RemoveEmptyEntries), line.EndsWith("!"));
                }
                catch (FormatException e)
                {
                    // index + 1 makes the line number 1-based; the original message follows the
                    // line text.
                    throw new FormatException($"{fileName}({index + 1}): {line}: {e.Message}");
                }
            }
        }

        public IList<MoveToNamespaceConfig> MoveToNamespace { get; } = new List<MoveToNamespaceConfig>();

        public IList<TypeReplacementConfig> TypesToReplace { get; } = new List<TypeReplacementConfig>();

        public IList<MemberReferenceReplacementConfig> MemberReferencesToReplace { get; } = new List<MemberReferenceReplacementConfig>();

        public IList<MethodRetargetConfig> MethodRetargets { get; } = new List<MethodRetargetConfig>();

        public IList<ComponentPropertyReplacementConfig> PropertiesToReplace { get; } = new List<ComponentPropertyReplacementConfig>();

        public IList<StringBasedMethodReplacerConfig> StringBasedMethodsToReplace { get; } = new List<StringBasedMethodReplacerConfig>();

        public IList<MemberReferenceRemovalConfig> MemberReferencesToRemove { get; } = new List<MemberReferenceRemovalConfig>();

        public IList<MethodSignatureChangeConfig> MethodSignatureChanges { get; } = new List<MethodSignatureChangeConfig>();

        private void Add(string[] parts, bool force)
        {
            // A line of only "!" leaves no parts after trimming, so kind is null and the default
            // case reports "unknown rule ''".
            var kind = parts.FirstOrDefault();
            switch (kind)
            {
                case "namespace":
                    Expect(parts, 3);
                    // The target namespace is kept as written, not parsed.
                    MoveToNamespace.Add(new MoveToNamespaceConfig { Source = parts[1].ParseType(), Target = parts[2], ForceUpdateRound = force });
                    break;
                case "type":
                    Expect(parts, 3);
                    TypesToReplace.Add(new TypeReplacementConfig { Source = parts[1].ParseType(), Target = parts[2].ParseType(), ForceUpdateRound = force });
                    break;
                case "member":
                    Expect(parts, 3);
                    MemberReferencesToReplace.Add(new MemberReferenceReplacementConfig { Source = ParseMember(parts[1]), Target = ParseMember(parts[2]), ForceUpdateRound = force });
                    break;
                case "retarget":
                    Expect(parts, 4);
                    // A non-numeric index makes int.Parse throw a FormatException, which the
                    // constructor reports with the line.
                    MethodRetargets.Add(new MethodRetargetConfig { Source = ParseMember(parts[1]), Target = ParseMember(parts[2]), ArgumentToReplace = int.Parse(parts[3]), ForceUpdateRound = force });
                    break;
                case "property":
                    Expect(parts, 3);
                    // PropertyType is kept as raw text, to be written into code as it stands.
                    PropertiesToReplace.Add(new ComponentPropertyReplacementConfig { Source = ParseMember(parts[1]), PropertyType = parts[2], ForceUpdateRound = force });
                    break;
                case "stringbased":
                    Expect(parts, 2);
                    StringBasedMethodsToReplace.Add(new StringBasedMethodReplacerConfig { Source = ParseMember(parts[1]), ForceUpdateRound = force });
                    break;
                case "remove":
                    Expect(parts, 2);
                    MemberReferencesToRemove.Add(new MemberReferenceRemovalConfig { Source = ParseMember(parts[1]), ForceUpdateRound = force });
                    break;
                case "signature":
                    Expect(parts, 3);
                    // "1,3" gives the list [1, 3]; an empty piece, as in "1,,3", makes int.Parse
                    // throw.
                    MethodSignatureChanges.Add(new MethodSignatureChangeConfig { Source = ParseMember(parts[1]), Removals = parts[2].Split(',').Select(int.Parse).ToList(), ForceUpdateRound = force });
                    break;
                default:
                    throw new FormatException($"unknown rule '{kind}'");
            }
        }

        private static void Expect(string[] parts, int count)
        {
            // The count includes the kind word, so "type A" (2 parts, 3 expected) reports "a
            // 'type' rule has 2 parts, not 1".
            if (parts.Length != count)
                throw new FormatException($"a '{parts[0]}' rule has {count - 1} parts, not {parts.Length - 1}");
        }

        /// <summary>
        /// Reads &lt;type&gt;::Name, or &lt;type&gt;::Name(P1,P2) for a method.
        /// </summary>
        private static MemberReferenceSpec ParseMember(string member)
        {
            var separator = member.IndexOf("::", StringComparison.Ordinal);
            // Without "::" the name is empty and the check below rejects the member.
            var name = separator < 0 ? string.Empty : member.Substring(separator + 2);
            var parameters = name.IndexOf('(');
            // This rejects "T::" (no name), "T::(A)" (no name before the parenthesis) and "T::M(A"
            // (no closing parenthesis).
            if (name.Length == 0 || parameters == 0 || parameters > 0 && !name.EndsWith(")"))
                throw new FormatException($"'{member}' is not a member: <type>::Name or <type>::Name(P1,P2)");

            // "::Name" gives a null declaring type, which MemberReferenceSpec.Matches accepts for
            // any type.
            var declaringType = separator == 0 ? null : member.Substring(0, separator).ParseType();
            if (parameters < 0)
                return new MemberReferenceSpec(declaringType, name, null, false, null);

            // For "T::M(A,B)", name is "M(A,B)" and parameters is 1, so the substring starts at 2
            // and takes 6 - 1 - 2 = 3 characters: "A,B".
            var parameterList = name.Substring(parameters + 1, name.Length - parameters - 2);
            // "()" gives an empty array, which matches only a method with no parameters, unlike
            // null, which matches any.
            var parameterTypes = parameterList.Length == 0 ? new string[0] : parameterList.Split(',');
            // The return type is always null here, so a rule never restricts it.
            return new MemberReferenceSpec(declaringType, name.Substring(0, parameters), null, true, parameterTypes);
        }
    }
}
