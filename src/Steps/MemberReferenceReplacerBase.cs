/*
 * Rewrites each resolved reference to a member that a rule matches, leaving rule lookup and harder
 * rewrites to subclasses through ConfigFor and ApplyNonTrivialReplacement. Each simple or generic
 * name is handled after its children. ReplaceIfRequired binds it, asks for a rule and first tries
 * an in-place rename, which may drop call parentheses, add a using directive or comment out a
 * clashing initializer entry. Edits are queued in UpdateCollector rather than made on the tree.
 * RequiresAnotherPass is raised by rules that ask for another round.
 */
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Log;
using APIUpdater.Framework.Core.Replacements;
using APIUpdater.Framework.Util;
using CSharpUpdater.Extensions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

namespace CSharpUpdater.Steps
{
	internal abstract class MemberReferenceReplacerBase<T> : UpdaterASTVisitorBase
		where T : MemberReferenceReplacementConfig
	{
		/// <summary>
		/// Returns the rule for a member, or null to leave its references alone.
		/// </summary>
		protected abstract T ConfigFor(MemberReferenceSpec member);

		/// <summary>
		/// Called only when no in-place rename applies.
		/// </summary>
		protected abstract void ApplyNonTrivialReplacement(SimpleNameSyntax node, SymbolInfo resolved, T replacement);

		public MemberReferenceReplacerBase(CSharpUpdaterContext context) : base(context) {}

		public override void VisitGenericName(GenericNameSyntax node)
		{
			// Children are visited first, so names inside type arguments are handled before the
			// generic name that holds them.
			base.VisitGenericName(node);
			ReplaceIfRequired(node);
		}

		public override void VisitIdentifierName(IdentifierNameSyntax node)
		{
			base.VisitIdentifierName(node);
			// Names inside using directives are never rewritten.
			if (node.FirstAncestorOrSelf<UsingDirectiveSyntax>() != null)
				return;

			ReplaceIfRequired(node);
		}

		private void ReplaceIfRequired(SimpleNameSyntax node)
		{
			var symbol = SymbolInfoFor(node);
			if (symbol.Symbol == null)
				return;

			var member = symbol.Symbol.AsMemberReferenceSpec();
			if (member == null)
				return;

			var replacement = ConfigFor(member);
			if (replacement == null)
				return;

			// A rename that fits in place ends the work here; otherwise the subclass rewrites the
			// expression.
			if (ApplySimpleNameReplacement(node, symbol.Symbol, null, replacement))
				return;
			
			ApplyNonTrivialReplacement(node, symbol, replacement);
		}

		protected bool ApplySimpleNameReplacement(SimpleNameSyntax nodeToReplace, ISymbol member, object namedExpression, MemberReferenceReplacementConfig replacement)
		{
			string namespaceToImport;
			if (!IsSimpleNameReplacement(member, replacement, out namespaceToImport))
				return false;
			
			// This is raised before the initializer check, so an entry that gets commented out
			// still asks for another pass.
			RequiresAnotherPass |= replacement.ForceUpdateRound;
			
			// Returning true without renaming keeps the caller from also trying the subclass
			// rewrite.
			if (CommentedOutClashingNamedExpression(nodeToReplace, replacement.Target.MemberName))
				return true;

			var replacementRange = ReplacementRangeForSimpleReplacement(nodeToReplace, member, replacement);
			UpdateCollector.Replace(replacementRange, ReplacementFor(member, replacement));
			
			InsertUsingNamespaceIfRequired(nodeToReplace, namespaceToImport);
			return true;
		}

		private void InsertUsingNamespaceIfRequired(SimpleNameSyntax nodeToReplace, string namespaceToImport)
		{
			if (string.IsNullOrWhiteSpace(namespaceToImport))
				return;
			// Usings is checked and then updated, so a later reference needing the same namespace
			// adds no second directive.
			if (Usings.Contains(namespaceToImport)) 
				return;

			Usings.Add(namespaceToImport);

			// Only top-level using directives count. The new directive goes at the end of the last
			// one with no line break, giving 'using Lib;using Ext;' in the tests.
			var lastUsingLocation = nodeToReplace.SyntaxTree.GetRoot().ChildNodes().LastOrDefault(node => node.IsKind(SyntaxKind.UsingDirective));
			Location location;
			if (lastUsingLocation != null)
			{
				location = lastUsingLocation.GetLocation();
			}
			else
			{
				var lastDirective = nodeToReplace.SyntaxTree.GetRoot().GetLastDirective();
				location = lastDirective != null
					? lastDirective.GetTrailingTrivia().Last().GetLocation()
					: nodeToReplace.SyntaxTree.GetRoot().GetLocation();
			}

			var pos = location.GetLineSpan().EndLinePosition.AsSourcePosition();

			UpdateCollector.Insert(pos, $"using {namespaceToImport};");
		}

		private SourceRange ReplacementRangeForSimpleReplacement(SimpleNameSyntax nodeToReplace, ISymbol member,
			MemberReferenceReplacementConfig replacement)
		{
			// For a generic name the range ends at its identifier, so 'Foo<int>' keeps its type
			// arguments; other names are replaced whole.
			var identifierSpan = nodeToReplace is GenericNameSyntax ? 
				nodeToReplace.Identifier.GetLocation().GetLineSpan() : nodeToReplace.GetLocation().GetLineSpan();
			var start = nodeToReplace.GetLocation().GetLineSpan().StartLinePosition.AsSourcePosition();
			var end = identifierSpan.EndLinePosition.AsSourcePositionOffsetedByOne();

			// When a method becomes a property, the range runs through the nearest enclosing
			// call's argument list, so 'a.GetSize()' becomes 'a.Size'.
			if (IsMethodBeingReplacedWithProperty(member, replacement))
			{
				var invocation = nodeToReplace.FirstAncestorOrSelf<InvocationExpressionSyntax>();
				if (invocation != null)
					end = invocation.ArgumentList.GetLocation().GetLineSpan().EndLinePosition.AsSourcePositionOffsetedByOne();
			}

			return new SourceRange(start, end);
		}

		private static bool IsMethodBeingReplacedWithProperty(ISymbol originalMember, MemberReferenceReplacementConfig replacement)
		{
			return originalMember.Kind == SymbolKind.Method && !replacement.Target.IsMethod;
		}

		/// <summary>
		/// Four checks, in order: the rule itself is a simple rename; the member's type is the
		/// target type or derives from it, as with 'a.OldName(1)' to 'a.NewName(1)'; an instance
		/// method becomes an extension, whose namespace may need importing; or a type rule maps the
		/// source's declaring type to the target's.
		/// </summary>
		private bool IsSimpleNameReplacement(ISymbol member, MemberReferenceReplacementConfig replacement, out string namespaceToImport)
		{
			namespaceToImport = null;

			if (replacement.IsSimpleNameReplacement())
				return true;

			if (member.ContainingType.IsSameOrSubTypeOf(replacement.Target.DeclaringType))
				return true;

			if (IsReplacingInstanceMethodWithExtension(member, replacement))
			{
				var usingNamespaceNotImported = !Usings.Any(u => u == replacement.Target.DeclaringType.Namespace);
				if (usingNamespaceNotImported)
					namespaceToImport = replacement.Target.DeclaringType.Namespace;
				return true;
			}

			// SingleOrDefault throws if more than one type rule matches the source type.
			var declaringTypeReplacement = Configuration.TypesToReplace
				.SingleOrDefault(t => replacement.Source.DeclaringType.Matches(t.Source));
			bool replacingDeclaringType = declaringTypeReplacement != null &&
				replacement.Target.DeclaringType.Matches(declaringTypeReplacement.Target);
			return replacingDeclaringType;
		}

		protected bool IsReplacingInstanceMethodWithExtension(ISymbol originalMember, MemberReferenceReplacementConfig replacement)
		{
			// A static member never counts as one being replaced by an extension call.
			if (originalMember.IsStatic)
				return false;

			var method = ResolveMethod(replacement.Target);
			return method != null && method.IsExtensionMethod;
		}

		private IMethodSymbol ResolveMethod(MemberReferenceSpec methodSpec)
		{
			if (!methodSpec.IsMethod)
				return null;

			// The target type is found by qualified name in the compilation. If it is missing,
			// this is logged verbosely and the rule is not treated as an extension.
			var declaringType = Compilation.FindTypeDeclarationByName(methodSpec.DeclaringType.QualifiedName);
			if (declaringType != null)
				return declaringType.FindMethod(candidate => SignatureMatches(candidate, methodSpec));
			UpdaterContext.Listener.Log(LogLevel.Verbose, "Fail to resolve target of replacement ({0}) because type {1} could not be resolved.", methodSpec, methodSpec.DeclaringType.FullyQualifiedName);
			return null;
		}

		private bool SignatureMatches(IMethodSymbol candidate, MemberReferenceSpec toBeMatched)
		{
			if (candidate.Name != toBeMatched.MemberName) return false;
			// Names and parameter counts must agree before types are compared position by
			// position. An extension's 'this' parameter is on both sides, so
			// 'Renamed(Lib.Api,System.Int32)' matches a two-parameter declaration.
			if (candidate.Parameters.Length != toBeMatched.ParameterTypes.Count()) return false;

			for (var i = 0; i < candidate.Parameters.Length; i++)
			{
				var param = candidate.Parameters[i].Type.AsTypeReferenceSpec();
				var type = toBeMatched.ParameterTypes.ElementAt(i).ParseType();
				if (!type.Matches(param))
					return false;
			}
			
			return true;
		}

		private bool CommentedOutClashingNamedExpression(SimpleNameSyntax namedExpression, string replacement)
		{
			if (namedExpression == null)
				return false;

			// Only the nearest enclosing initializer is searched, and only its simple assignments.
			var expression = namedExpression.Ancestors().OfType<InitializerExpressionSyntax>().FirstOrDefault();
			if (expression == null)
				return false;
			
			var range = RangeToCommentOutDueToClashingNameInObjectInitializer(expression.Expressions.OfType<AssignmentExpressionSyntax>(), namedExpression, replacement);
			if (!range.IsValid)
				return false;
			
			UpdateCollector.Insert(range.Start, "/*");
			UpdateCollector.Insert(range.End, "*/");
			UpdaterContext.Listener.Log(
				LogLevel.Verbose,
				"warning: Expression '{0}' in '{1}' has been commented out due to member '{2}' being replaced with '{3}'.",
				namedExpression, namedExpression.GetLocation().GetMappedLineSpan().Path, namedExpression.Identifier, replacement);
			return true;
		}

		private SourceRange RangeToCommentOutDueToClashingNameInObjectInitializer(IEnumerable<AssignmentExpressionSyntax> elements, SimpleNameSyntax nameToReplace, string replacementName)
		{
			// The entry is matched by its token, not its text, so only this occurrence counts. A
			// clash needs another entry that already assigns the replacement name.
			var referenced = elements.SingleOrDefault(ae => IdentifierEquals(ae, nameToReplace));
			bool elementCollides = elements.Any(ae => IdentifierEquals(ae, replacementName));
			if (!elementCollides || referenced == null)
				return SourceRange.InvalidRange;

			var originalExpressionParentLineSpan = referenced.GetLocation().GetLineSpan();
			LinePosition start;
			SourcePosition end;
			// A first entry is commented out together with the comma after it, and any later entry
			// together with the comma before it, so the remaining list stays well formed.
			if (referenced == elements.First())
			{
				start = referenced.GetLocation().GetLineSpan().StartLinePosition;
				var commaToken = referenced.Parent.DescendantTokens().Where(t => t.IsKind(SyntaxKind.CommaToken)).First();
				end = commaToken.GetLocation().GetLineSpan().EndLinePosition.AsSourcePosition();
			}
			else
			{
				var prevCommaToken = referenced.Parent.DescendantTokens().Where(
					t => t.IsKind(SyntaxKind.CommaToken) &&
					t.GetLocation().GetLineSpan().StartLinePosition < originalExpressionParentLineSpan.StartLinePosition);
				start = prevCommaToken.Last().GetLocation().GetLineSpan().EndLinePosition;
				end = referenced.GetLocation().GetLineSpan().EndLinePosition.AsSourcePosition();
			}
			return new SourceRange(start.AsSourcePositionOffsetedByOne(), end);
		}

		private bool IdentifierEquals(AssignmentExpressionSyntax ae, string identifier)
		{
			var ie = ae.Left as IdentifierNameSyntax;
			if (ie == null)
				return false;
			return ie.Identifier.ValueText == identifier;
		}

		private bool IdentifierEquals(AssignmentExpressionSyntax ae, SimpleNameSyntax nameToReplace)
		{
			var ie = ae.Left as IdentifierNameSyntax;
			if (ie == null)
				return false;
			return ie.Identifier == nameToReplace.Identifier;
		}

		private static string ReplacementFor(ISymbol original, MemberReferenceReplacementConfig replacement)
		{
			// A property turned into a method gains '()'. A target whose name is the wildcard
			// keeps the original member's name.
			var parenthesisIfNeeded = original.Kind == SymbolKind.Property && replacement.Target.IsMethod ? "()" : string.Empty;
			var target = replacement.Target.IsWildcard(MemberReferenceSpec.ReferenceSubcomponent.Name) ? original.Name : replacement.Target.MemberName;
			return target + parenthesisIfNeeded;
		}
	}
}
