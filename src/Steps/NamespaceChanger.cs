/*
 * Rewrites references to types whose namespace is configured to move, and removes using directives
 * left serving only the old namespaces. During the walk, using directives are recorded before the
 * members that follow them. Each identifier, qualified name and member access then removes its
 * symbol's namespace from the unused set and tries a configured move, with member accesses first
 * filtered through CandidateExpressionEvaluator. A move queues an edit on UpdateCollector and
 * remembers the source namespace; after the walk, unused directives for those namespaces are
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSharpUpdater.Extensions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core;
using APIUpdater.Framework.Log;

namespace CSharpUpdater.Steps
{
    class NamespaceChanger : UpdaterASTVisitorBase
    {
        /// <summary>
        /// Keyed by the directive's namespace text, so duplicate directives share one list. An
        /// entry is dropped as soon as any symbol from that namespace is seen.
        /// </summary>
        IDictionary<string, IList<UsingDirectiveSyntax>> unusedNamespace = new Dictionary<string, IList<UsingDirectiveSyntax>>();
        IList<string> movedFromNamespaces = new List<string>();
        /// <summary>
        /// Alias names from `using X = ...`; simple references to them are never moved.
        /// </summary>
        ISet<string> aliasedTypes = new HashSet<string>();

        public NamespaceChanger(CSharpUpdaterContext updateContext) : base(updateContext)
        {}

        public override void VisitUsingDirective(UsingDirectiveSyntax node)
        {
            if(node.Alias != null)
            {
                // The alias target is still visited so a moved type inside it can be rewritten,
                // but the directive is not registered for removal.
                aliasedTypes.Add(node.Alias.Name.Identifier.Text);
                node.Name.Accept(this);
                return;
            }

            IList<UsingDirectiveSyntax> nsList;
            var ns = node.Name.ToString();
            if(!unusedNamespace.TryGetValue(ns, out nsList))
            {
                nsList = new List<UsingDirectiveSyntax>();
                unusedNamespace.Add(ns, nsList);
            }
            nsList.Add(node);
            base.VisitUsingDirective(node);
        }

        public override void VisitCompilationUnit(CompilationUnitSyntax node)
        {
            base.VisitCompilationUnit(node);

            // Only directives that are both unused and for a namespace some type was moved out of
            // are removed. An unused using for an untouched namespace stays.
            var redundantUsingDirectives = unusedNamespace.Where(nsPair => movedFromNamespaces.Contains(nsPair.Key)).SelectMany(pair => pair.Value);
            foreach (var directive in redundantUsingDirectives)
                UpdateCollector.Remove(directive.AsSourceRange());
         }

        public override void VisitIdentifierName(IdentifierNameSyntax node)
        {
            CollectNamespaceUsage(node);
            // Simple names get the target namespace prefixed in place, e.g. `Foo` becomes
            // `Target.Foo`, instead of being replaced.
            MoveToNamespaceIfNeeded(node, node.Identifier.Text, true);
        }

        public override void VisitQualifiedName(QualifiedNameSyntax node)
        {
            CollectNamespaceUsage(node);
            // For example, `Old.Sub.Foo` gives the key "Old.Sub.Foo". When no move applies, the
            // children are visited so the left part or generic arguments can still match.
            if (!MoveToNamespaceIfNeeded(node, $"{node.Left}.{node.Right.Identifier.ValueText}"))
                base.VisitQualifiedName(node);
        }

        public override void VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
        {
            // Collecting namespace usage before validation so that
            // invalid cases like `System.Convert.ToInt32()` don't remove namespaces
            CollectNamespaceUsage(node);
            var evalResult = CandidateExpressionEvaluator.HasPotentialTypeReferenceToUpdate(node, GetSemanticModel(node.SyntaxTree));
            if (!evalResult)
                return;

            // The receiver is tried as a whole type name, e.g. `Old.Foo` in `Old.Foo.Bar()`. The
            // member name is visited only when generic, so plain member names are never treated as
            // types.
            if (!MoveToNamespaceIfNeeded(node.Expression, node.Expression.ToString()))
            {
                node.Expression.Accept(this);
                if (node.Name is GenericNameSyntax)
                    node.Name.Accept(this);
            }
        }
        
        public override void VisitGenericName(GenericNameSyntax node)
        {
            // Only the type arguments are checked, never the generic name's own identifier.
            foreach (TypeSyntax arg in node.TypeArgumentList.Arguments)
                arg.Accept(this);
        }

        /// <summary>
        /// Returns true when the reference is handled, including aliased names, which are left
        /// untouched; false tells callers to keep descending.
        /// </summary>
        bool MoveToNamespaceIfNeeded(ExpressionSyntax typeNode, string typeName, bool isSimpleTypeName = false)
        {
            if (IsAliasedTypeSimpleReference(typeNode))
                return true;

            var typeSymbol = TypeSymbolInfoFor(typeNode);
            var configForType = new NamespaceChangeMixin(typeName, Configuration.MoveToNamespace.ToList());
            if (configForType.Config == null)
                return false;

            if (HasTypeNameClash(typeNode, typeSymbol, configForType.Config.Target))
                return false;

            if (isSimpleTypeName)
                UpdateCollector.Insert(typeNode.AsSourceRange().Start, configForType.Config.Target + ".");
            else
                UpdateCollector.Replace(typeNode.AsSourceRange(), configForType.Replacement);

            movedFromNamespaces.Add(configForType.Config.Source.Namespace);
            // Another round runs when any matched config asks for it.
            RequiresAnotherPass |= configForType.Config.ForceUpdateRound;
            UpdaterContext.State |= APIUpdaterState.CodeUpdated;
            return true;
        }

        bool IsAliasedTypeSimpleReference(ExpressionSyntax typeNode)
        {
            return typeNode is IdentifierNameSyntax && aliasedTypes.Contains(((IdentifierNameSyntax)typeNode).Identifier.Text);
        }

        void CollectNamespaceUsage(ExpressionSyntax typeNode)
        {
            // Unresolved names contribute nothing, so a using whose types no longer resolve can
            // still be removed.
            var typeSymbol = TypeSymbolInfoFor(typeNode);
            if (typeSymbol.Symbol == null)
                return;
            if (typeSymbol.Symbol.ContainingNamespace == null)
                return;

            var ns = typeSymbol.Symbol.ContainingNamespace.ToDisplayString();
            if (unusedNamespace.ContainsKey(ns))
                unusedNamespace.Remove(ns);
        }

        bool HasTypeNameClash(ExpressionSyntax toBeResolved, SymbolInfo typeSymbol, string targetNamespace)
        {
            // This handles the case where the type to be moved clashes with another type with the same name in another namespace.
            // We need to rename the type being moved, or skip updating this case in general. We are skipping for now.
            var symbolInfo = TypeSymbolInfoFor(toBeResolved);
            // A name that binds to nothing and has no candidates is taken as the moved type and
            // counts as no clash.
            if (symbolInfo.Symbol == null)
            {
                if (symbolInfo.CandidateSymbols.Length == 0)
                {
                    return false;
                }
            }

            var symbol = symbolInfo.Symbol ?? symbolInfo.CandidateSymbols.FirstOrDefault();

            // For an array such as `Foo[]` the element type is checked; an unknown element type
            // counts as no clash.
            var arraySymbol = symbolInfo.Symbol as IArrayTypeSymbol;
            if (arraySymbol != null)
            {
                if (arraySymbol.ElementType.TypeKind == TypeKind.Unknown)
                    return false;
                symbol = arraySymbol.ElementType;
            }

            // From here every path returns true. Non-types and types already in the target
            // namespace are skipped silently, and any other named type is logged as a clash, e.g.
            // `Foo` binding to `Other.Foo` when Foo is configured to move to `New`.
            var typeInTargetNamespace = symbol.Kind == SymbolKind.NamedType;
            if (!typeInTargetNamespace)
                return true;

            if (symbol.ContainingNamespace.ToDisplayString() == targetNamespace)
                return true;

            var fullName = symbol.ContainingNamespace == null || symbol.ContainingNamespace.IsGlobalNamespace
                ? symbol.Name
                : $"{symbol.ContainingNamespace.ToDisplayString()}.{symbol.Name}";

            UpdaterContext.Listener.Log(LogLevel.Warning, "Skipping update because type '{0}' (configured to be moved to '{1}.{0}') clashes with '{2}' in '{3}'.", symbol.Name, targetNamespace, fullName, toBeResolved.PathAndLocation());
            return true;
        }
    }
}
