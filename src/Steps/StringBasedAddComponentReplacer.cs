/*
 * Rewrites calls that configuration lists under StringBasedMethodsToReplace, in which a component
 * type is given as a string. If the string resolves to a type, the call becomes generic, so
 * `AddComponent("Foo")` turns into `AddComponent<Foo>()`. Otherwise the call is sent through a
 * runtime helper class, which also gets the receiver and the source location. For each invocation
 * the code finds the config from its symbol, reads a literal or const string, resolves it through
 * an ordered lookup, and records edits in UpdateCollector. Edits are only collected here, and
 * ForceUpdateRound can request another pass.
 */
using System;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core.Replacements;
using APIUpdater.Framework.Log;
using CSharpUpdater.Extensions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace CSharpUpdater.Steps
{
	internal class StringBasedAddComponentReplacer : UpdaterASTVisitorBase
	{
		public StringBasedAddComponentReplacer(CSharpUpdaterContext context) : base(context)
		{
		}

		public override void VisitInvocationExpression(InvocationExpressionSyntax invocationExpression)
		{
			// Children are walked first, so invocations nested in the receiver or arguments are
			// handled before this one.
			base.VisitInvocationExpression(invocationExpression);

			var config = AddComponentReplacementConfigFor(invocationExpression);
			if (config == null)
				return;

			// A matched call must have exactly one argument; Single throws on zero or several.
			var firstArgumentSyntax = invocationExpression.ArgumentList.Arguments.Single();
			var literalComponentName = TryResolveLiteralComponentName(firstArgumentSyntax);

			// Arguments that are neither string literals nor const fields cannot be known
			// statically, so they take the runtime helper path.
			if (literalComponentName == null)
			{
				UpdateUnresolvableComponentType(invocationExpression, firstArgumentSyntax);
			}
			else
			{
				MoveToNamespaceConfig nsChange;
				var resolvedComponentType = TryResolveComponentType(literalComponentName, out nsChange);
				if (resolvedComponentType == null)
				{
					UpdateUnresolvableComponentType(invocationExpression, firstArgumentSyntax);
				}
				else
				{
					UpdateResolvedComponentType(invocationExpression, resolvedComponentType, nsChange);
					// Set only on a successful generic rewrite, so a config with ForceUpdateRound
					// asks for one more round.
					RequiresAnotherPass |= config.ForceUpdateRound;
				}
			}
		}

		private void UpdateResolvedComponentType(InvocationExpressionSyntax invocationExpression, ITypeSymbol resolvedComponentType, MoveToNamespaceConfig namespaceChangeConfig)
		{
			var tree = invocationExpression.SyntaxTree;
			var semanticModel = GetSemanticModel(tree);

			// Without a namespace move the simple name is qualified only as far as the current
			// usings require; with a move the target namespace is always written out, e.g. target
			// "B" and type Foo give "B.Foo".
			var typeReference = namespaceChangeConfig == null
				? resolvedComponentType.Name.QualifyAsRequired(
					resolvedComponentType.ContainingNamespace.Name,
					Usings, semanticModel)
				: namespaceChangeConfig.Target + "." +
				  resolvedComponentType.Name;

			// The string argument is removed and "<Type>" is inserted before the open parenthesis;
			// the +1 on line and character turns Roslyn's zero-based position into a one-based
			// one, so line 4 column 10 becomes (5,11).
			UpdateCollector.Replace(invocationExpression.ArgumentList.Arguments.Single().AsSourceRange(), "");
			var openParenPosition = invocationExpression.ArgumentList.DescendantTokens().FirstOrDefault(t => t.IsKind(SyntaxKind.OpenParenToken)).GetLocation().GetLineSpan().StartLinePosition;
			UpdateCollector.Insert(new SourcePosition(openParenPosition.Line + 1, openParenPosition.Character + 1), "<" + typeReference + ">");
		}

		/// <summary>
		/// For `go.AddComponent("Foo")` the helper's full name is inserted before `go`, and `go` is
		/// moved to the argument's position, so the remaining `.AddComponent` now follows the
		/// helper name. A call with no receiver gets the helper name plus "." before the method
		/// name, and `this` as the moved-in argument.
		/// </summary>
		private void UpdateUnresolvableComponentType(InvocationExpressionSyntax invocationExpression,
			ArgumentSyntax componentArg)
		{
			var parentMemberAccess = invocationExpression.Expression as MemberAccessExpressionSyntax;
			// With no member access the invoked name itself serves only as the insertion point for
			// the helper prefix.
			var receiver = parentMemberAccess == null ? invocationExpression.Expression : parentMemberAccess.Expression;
			bool hasNoReceiver = parentMemberAccess == null;

			UpdateCollector.Insert(receiver.AsSourcePosition(),
				ScriptUpdatingConstants.RuntimeHelperClass.FullName + (hasNoReceiver ? "." : ""));
			if (hasNoReceiver)
			{
				UpdateCollector.Insert(componentArg.AsSourcePosition(), "this");
			}
			else
			{
				UpdateCollector.Move(receiver.AsSourceRange(), componentArg.AsSourcePosition());
			}

			var location = invocationExpression.GetLocation().GetLineSpan();
			// The quoted "path (line,col)" string is one-based, so a call at zero-based 4,10 is
			// written as (5,11).
			UpdateCollector.Insert(componentArg.AsSourcePosition(),
				$@", ""{location.Path} ({location.StartLinePosition.Line + 1},{location.StartLinePosition.Character + 1})"", ");
		}

		/// <summary>
		/// Lookup order: the name as written, then under UnityEngine, then under each using, then a
		/// configured namespace move of the name, then a move of each using-qualified name. The
		/// first hit wins and namespaceChangeConfig is set only by the move steps.
		/// </summary>
		private ITypeSymbol TryResolveComponentType(string literalComponentName, out MoveToNamespaceConfig namespaceChangeConfig)
		{
			namespaceChangeConfig = null;

			var declaration = Compilation.FindTypeDeclarationByName(literalComponentName);
			if (declaration != null)
				return declaration;
			declaration = Compilation.FindTypeDeclarationByName("UnityEngine." + literalComponentName);
			if (declaration != null)
				return declaration;
			var declarationWithUsingNS = Usings.Select(ns => Compilation.FindTypeDeclarationByName(ns + "." + literalComponentName)).FirstOrDefault(r => r != null);
			if (declarationWithUsingNS != null)
				return declarationWithUsingNS;

			namespaceChangeConfig = Configuration.MoveToNamespace.FirstOrDefault(m =>
				m.Source.QualifiedName == literalComponentName);
			if (namespaceChangeConfig != null)
			{
				// The namespace is stripped from a configured source name before the target is
				// applied, so "Old.Ns.Foo" moved to "New" is looked up as "New.Foo". A matching
				// move whose target lookup fails returns null without trying the usings.
				var type = literalComponentName.Substring(literalComponentName.LastIndexOf('.') + 1);
				return Compilation.FindTypeDeclarationByName(namespaceChangeConfig.Target + "." + type);
			}

			// Here the literal is unqualified: with using "A", literal "Foo" and a move of "A.Foo"
			// to "B", the lookup is "B.Foo".
			foreach (var ns in Usings)
			{
				var toBeFound = ns + "." + literalComponentName;
				namespaceChangeConfig = Configuration.MoveToNamespace.FirstOrDefault(m =>
					m.Source.QualifiedName == toBeFound);
				if (namespaceChangeConfig != null)
				{
					return Compilation.FindTypeDeclarationByName(namespaceChangeConfig.Target + "." + literalComponentName);
				}
			}

			return null;
		}

		/// <summary>
		/// A literal yields its unescaped ValueText, and a const field yields its constant value.
		/// Anything else yields null, and SymbolInfoFor may log a warning when it cannot resolve
		/// it.
		/// </summary>
		private string TryResolveLiteralComponentName(ArgumentSyntax componentArg)
		{
			if (!componentArg.Expression.IsKind(SyntaxKind.StringLiteralExpression))
			{
				var info = SymbolInfoFor(componentArg.Expression);
				var fieldSymbol = info.Symbol as IFieldSymbol;
				if (fieldSymbol != null && fieldSymbol.IsConst)
				{
					return (string) fieldSymbol.ConstantValue;
				}
				return null;
			}

			var literal = (LiteralExpressionSyntax) componentArg.Expression;
			return literal.Token.ValueText;
		}

		/// <summary>
		/// An unresolved invocation, or a method that no config lists, yields null and is left
		/// untouched; SingleOrDefault throws if two configs match the same method.
		/// </summary>
		private StringBasedMethodReplacerConfig AddComponentReplacementConfigFor(InvocationExpressionSyntax invocationExpression)
		{
			var tree = invocationExpression.SyntaxTree;
			var semanticModel = GetSemanticModel(tree);

			var symbolTarget = semanticModel.GetSymbolInfo(invocationExpression);
			if (symbolTarget.Symbol == null)
				return null;
			var other = symbolTarget.Symbol.AsMemberReferenceSpec();
			return Configuration.StringBasedMethodsToReplace.SingleOrDefault(c => c.Source.Matches(other));
		}
	}
}
