/*
 * Rewrites references to properties listed in the configuration's PropertiesToReplace into
 * GetComponent<T>() calls. Each visited identifier is resolved, and only those that bind to a
 * property continue. A spec is then built from the containing type, the name and the expression's
 * type, and matched against configured sources. On a match, a text replacement over the
 * identifier's span is queued and another pass is requested.
 */
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core.Replacements;
using CSharpUpdater.Extensions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace CSharpUpdater.Steps
{
    class DeprecatedGetComponentPropertyShortcutUpdater : UpdaterASTVisitorBase
    {
        public DeprecatedGetComponentPropertyShortcutUpdater(CSharpUpdaterContext updaterContext) : base(updaterContext)
        {
            
        }

        public override void VisitIdentifierName(IdentifierNameSyntax node)
        {
            base.VisitIdentifierName(node);
            ReplacePropertyReferenceIfRequired(node, node);
        }

        /// <summary>
        /// VisitIdentifierName passes the same node as both arguments, so the span that gets
        /// replaced is exactly the identifier that resolved.
        /// </summary>
        void ReplacePropertyReferenceIfRequired(SyntaxNode thingThatShouldResolveToProperty, SyntaxNode expressionToReplace)
        {
            var tree = thingThatShouldResolveToProperty.SyntaxTree;
            var sm = GetSemanticModel(tree);

            var thingSymbolInfo = sm.GetSymbolInfo(thingThatShouldResolveToProperty);
            if (thingSymbolInfo.Symbol == null || (thingSymbolInfo.Symbol.Kind != SymbolKind.Property))
                return;

            // Uses the expression's type as seen at this node, collapsed to its element type for
            // arrays, to match the way AsTypeReferenceSpec treats arrays.
            var type = GetTypeOf(sm, thingThatShouldResolveToProperty);
            var other = new MemberReferenceSpec(thingSymbolInfo.Symbol.ContainingType.AsTypeReferenceSpec(),
                                                thingSymbolInfo.Symbol.Name,
                                                type.AsTypeReferenceSpec(), false);

            // SingleOrDefault throws if two configured entries match the same reference.
            var config = Configuration.PropertiesToReplace.SingleOrDefault(candidate => candidate.Source.Matches(other));

            if (config == null)
                return;

            // Passes only the last segment of the property's containing namespace, because
            // INamespaceSymbol.Name is the simple name. The file's usings are also passed, so
            // qualification can depend on what is already imported.
            var qualifiedName = config.PropertyType.QualifyAsRequired(thingSymbolInfo.Symbol.ContainingNamespace.Name, Usings, sm);

            var lineSpan = expressionToReplace.GetLocation().GetLineSpan();
            var replacement = $"GetComponent<{qualifiedName}>()";

            // Roslyn positions are zero-based with an exclusive end. Start line and column, and
            // end line, are shifted by one, while the end column is left as is, so it becomes the
            // one-based column of the last character. For an identifier at characters 8 to 16:
            // start 8 becomes column 9, and exclusive end 17 stays 17.
            var startPosition = new SourcePosition(lineSpan.StartLinePosition.Line + 1, lineSpan.StartLinePosition.Character + 1);
            var endPosition = new SourcePosition(lineSpan.EndLinePosition.Line + 1, lineSpan.EndLinePosition.Character);
            UpdateCollector.Replace(new SourceRange(startPosition, endPosition), replacement);

            // The inserted GetComponent call is new text that earlier steps have not seen, so
            // another round is requested.
            RequiresAnotherPass = true;
        }

        ITypeSymbol GetTypeOf(SemanticModel sm, SyntaxNode node)
        {
            var typeInfo = sm.GetTypeInfo(node);

            if (typeInfo.Type is IArrayTypeSymbol array)
                return array.ElementType;

            return typeInfo.Type;
        }
    }
}
