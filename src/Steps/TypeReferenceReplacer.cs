/*
 * Replaces references to types listed in TypesToReplace with the configured target name, qualified
 * only as far as the file's usings require. Identifiers and qualified names are checked after
 * their children are walked; generic names are walked but not replaced.
 */
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Util;
using CSharpUpdater.Extensions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace CSharpUpdater.Steps
{
	internal class TypeReferenceReplacer : UpdaterASTVisitorBase
	{
		public TypeReferenceReplacer(CSharpUpdaterContext context) : base(context)
		{
		}

		public override void VisitIdentifierName(IdentifierNameSyntax node)
		{
			base.VisitIdentifierName(node);
			ReplaceIfTypeReferencesMatches(node);
		}

		public override void VisitQualifiedName(QualifiedNameSyntax node)
		{
			base.VisitQualifiedName(node);
			ReplaceIfTypeReferencesMatches(node);
		}

		public override void VisitGenericName(GenericNameSyntax node)
		{
			base.VisitGenericName(node);
		}

		void ReplaceIfTypeReferencesMatches(SyntaxNode node)
		{
			var semanticModel = GetSemanticModel(node.SyntaxTree);
			var info = semanticModel.GetSymbolInfo(node);
			// Non-type symbols are skipped, while unresolved names go on to matching.
			if (info.Symbol != null && info.Symbol.Kind != SymbolKind.NamedType)
				return;
			// When the name is the right side of `Ns.Foo` or `Outer.Inner`, the whole member
			// access is replaced, so the old qualifier does not survive in front of the new name.
			var parent = node.Parent as MemberAccessExpressionSyntax;
			if (parent != null)
			{
				var receiver = semanticModel.GetSymbolInfo(parent.Expression);
				if (receiver.Symbol != null &&
				    (receiver.Symbol.Kind == SymbolKind.Namespace || IsNestedTypeOf(info, receiver)))
					node = parent;
			}



			var other = info.Symbol.AsTypeReferenceSpec();
			var typeReferences = Configuration.TypesToReplace;
			// SingleOrDefault throws if two replacement entries match the same type.
			var updateConfig = typeReferences.SingleOrDefault(candidate => candidate.Source.Matches(other));
			if (updateConfig == null)
				return;
			var replacement = updateConfig.Target.TypeQualifiedName.ILToSourceCodeName()
				.QualifyAsRequired(updateConfig.Target.Namespace, Usings, semanticModel);
			UpdateCollector.Replace(node.AsSourceRange(), replacement);
			// RequiresAnotherPass is only ever raised here, so one forcing replacement keeps it
			// set for the rest of the walk.
			RequiresAnotherPass |= updateConfig.ForceUpdateRound;
		}

		static bool IsNestedTypeOf(SymbolInfo inner, SymbolInfo outer)
		{
			return inner.Symbol != null && inner.Symbol.ContainingType == outer.Symbol;
		}
	}
}
