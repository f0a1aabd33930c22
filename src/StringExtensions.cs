/*
 * Decides whether a type name must carry its namespace prefix in a given file.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace CSharpUpdater
{
    public static class StringExtensions
    {
        /// <summary>
        /// Returns the bare name when there is no namespace, or when the namespace is in scope and
        /// no type declared in this tree shares the simple name; otherwise prefixes it, so Foo in N
        /// becomes N.Foo.
        /// </summary>
        public static string QualifyAsRequired(this string unqualifiedTypeName, string @namespace, ISet<string> namespacesInScope, SemanticModel model)
        {
            if (string.IsNullOrWhiteSpace(@namespace)) return unqualifiedTypeName;

            if (!namespacesInScope.Contains(@namespace)) return @namespace + "." + unqualifiedTypeName;

            if (HasNameClashWith(model, namespacesInScope, @namespace, unqualifiedTypeName)) return @namespace + "." + unqualifiedTypeName;

            return unqualifiedTypeName;
        }

        private static bool HasNameClashWith(SemanticModel model, ISet<string> namespacesInScope, string @namespace, string unqualifiedTypeName)
        {
            return model.SyntaxTree.GetCompilationUnitRoot().DescendantNodes().OfType<BaseTypeDeclarationSyntax>().Any(node => NameClashChecker(node.Identifier.ToString(), "", @namespace, unqualifiedTypeName, namespacesInScope));
        }

        /// <summary>
        /// Called with an empty actual namespace, so any declaration with the same simple name
        /// counts as a clash whenever the candidate namespace is non-empty.
        /// </summary>
        private static bool NameClashChecker(string actualSimpleName, string actualNamespace, string candidateNamespace, string unqualifiedTypeName, ISet<string> namespacesInScope)
        {
            return actualSimpleName == unqualifiedTypeName
                   && actualNamespace != candidateNamespace
                   && (namespacesInScope.Contains(actualNamespace) || string.IsNullOrWhiteSpace(actualNamespace));
        }

    }
}
