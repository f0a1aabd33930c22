/*
 * Replaces references to configured members with a member of another type by overwriting the old
 * reference with a newly qualified name. ConfigFor and ApplyNonTrivialReplacement override hooks
 * of MemberReferenceReplacerBase: the first looks up a matching entry in the configuration, the
 * second computes the source range to overwrite and the replacement text and hands both to the
 * update collector. A configuration can also request another update round.
 */
using System;
using CSharpUpdater.Extensions;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core.Replacements;
using APIUpdater.Framework.Util;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;


namespace CSharpUpdater.Steps
{
    class MemberReferenceReplacer : MemberReferenceReplacerBase<MemberReferenceReplacementConfig>
    {
        public MemberReferenceReplacer(CSharpUpdaterContext context) : base(context)
        {
        }

        protected override MemberReferenceReplacementConfig ConfigFor(MemberReferenceSpec member)
        {
            return Configuration.MemberReferencesToReplace.FindMatch(member);
        }

        protected override void ApplyNonTrivialReplacement(SimpleNameSyntax node, SymbolInfo resolved, MemberReferenceReplacementConfig config)
        {
            var replacementRange = ReplacementRangeFor(resolved.Symbol, node, config);
            var semanticModel = GetSemanticModel(node.SyntaxTree);
            var replacementFullyQualifiedName = ReplacementFullyQualifiedNameFor(resolved.Symbol, config, semanticModel);

            UpdateCollector.Replace(replacementRange, replacementFullyQualifiedName);

            // The flag is only OR-ed in here, so a single forcing configuration during a pass is
            // enough to request another round.
            RequiresAnotherPass |= config.ForceUpdateRound;
        }

        private static SourceRange ReplacementRangeFor(ISymbol resolved, SimpleNameSyntax nodeToReplace, MemberReferenceReplacementConfig replacement)
        {
            // A method replaced by a non-method target, such as a property, must lose its call
            // syntax, so the whole enclosing invocation, arguments included, is overwritten.
            var isResolvedIdentifierAMethodInvocation = resolved.Kind == SymbolKind.Method && !replacement.Target.IsMethod;
            if (isResolvedIdentifierAMethodInvocation)
            {
                // The nearest invocation enclosing the name; null if there is none.
                var invocation = nodeToReplace.Ancestors(ascendOutOfTrivia: true).OfType<InvocationExpressionSyntax>().FirstOrDefault();
                return invocation.AsSourceRange();
            }

            // For a generic name only the identifier is covered, so a type argument list such as
            // <T> stays after the new name.
            var replacementEndPosition = nodeToReplace is GenericNameSyntax 
                ? nodeToReplace.Identifier.GetLocation().GetLineSpan()
                : nodeToReplace.GetLocation().GetLineSpan();
            // Starting at the parent takes in a qualifier: in Old.Member the range begins at Old,
            // so the type name is replaced along with the member.
            var replacementStartPosition = nodeToReplace.Parent.GetLocation().GetLineSpan();

            var sourceStart = replacementStartPosition.StartLinePosition.AsSourcePosition();
            var sourceEnd = replacementEndPosition.EndLinePosition.AsSourcePositionOffsetedByOne();

            return new SourceRange(sourceStart, sourceEnd);
        }

        private string ReplacementFullyQualifiedNameFor(ISymbol resolved, MemberReferenceReplacementConfig replacement, SemanticModel semanticModel)
        {
            // A wildcard member name in the target keeps the resolved member's own name.
            var methodName = replacement.Target.MemberName.NonWildcardOrDefault(resolved.Name);
            // The IL-style type name is turned into source syntax, then qualified only as far as
            // the usings and the semantic model require.
            return replacement.Target.DeclaringType.TypeQualifiedName.ILToSourceCodeName().QualifyAsRequired(replacement.Target.DeclaringType.Namespace, Usings, semanticModel) + "." + methodName;
        }
    }
}
