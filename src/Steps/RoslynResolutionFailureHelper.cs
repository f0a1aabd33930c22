/*
 * Decides whether an expression that failed to resolve touches a member marked [Obsolete] with a
 * message containing "(UnityUpgradable)", or is the `var` keyword. From the starting node it moves
 * down, from an invocation to its callee and from a member access to its receiver, and up, from an
 * identifier or member binding to its parent expression. Each public call builds a fresh instance,
 * so the set of visited expressions lives for one query and stops the up and down moves from
 * looping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace CSharpUpdater.Steps
{
	/// <summary>
	/// This class checks to see if any of the expressions have a reference to an obsolete member. A failure to
	/// resolve such a reference is expected and not an error, so we need to identify those cases.
	/// 
	/// </summary>
	internal class RoslynResolutionFailureHelper : CSharpSyntaxVisitor<bool>
	{
		private readonly SemanticModel _semanticModel;
		private readonly ISet<ExpressionSyntax> seen;

		RoslynResolutionFailureHelper(SemanticModel semanticModel) {
			this._semanticModel = semanticModel;
			this.seen = new HashSet<ExpressionSyntax> ();
		}

		public static bool HasReferencesToObsoleteMembers(ExpressionSyntax node, CSharpUpdaterContext context, SemanticModel semanticModel)
		{
			return node.Accept(new RoslynResolutionFailureHelper(semanticModel));
		}

		public override bool VisitInvocationExpression(InvocationExpressionSyntax node)
		{
			if (AlreadyVisited (node))
				return false;
			return IsMemberMarkedAsObsolete(node.Expression) || node.Expression.Accept(this);
		}

		public override bool VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
		{
			if (AlreadyVisited (node))
				return false;
			if (IsMemberMarkedAsObsolete(node.Expression))
				return true;
			if (IsMemberMarkedAsObsolete (node.Name))
				return true;
			return node.Expression.Accept(this);
		}

		public override bool VisitMemberBindingExpression(MemberBindingExpressionSyntax node)
		{
			// In `a?.B()` the `.B` binding has no receiver of its own, so the check moves to the
			// enclosing expression, which is then marked visited.
			return ((ExpressionSyntax)node.Parent).Accept (this);
		}

		public override bool VisitConditionalAccessExpression(ConditionalAccessExpressionSyntax node)
		{
			// Only the symbols of the two parts are checked here; neither part is walked further.
			return IsMemberMarkedAsObsolete(node.Expression) || IsMemberMarkedAsObsolete(node.WhenNotNull);
		}

		public override bool VisitIdentifierName(IdentifierNameSyntax node)
		{
			// A `var` keyword counts as a hit, so its resolution failures are never reported as
			// warnings.
			if (node.IsVar)
				return true;
			if (AlreadyVisited (node))
				return false;
			// Climbing only into a parent not yet seen keeps an identifier reached from its parent
			// from bouncing back up.
			if (!seen.Contains (node.Parent)) {
				bool? result = VisitParentAsExpression (node);
				if (result.HasValue)
					return result.Value;
			}
			return IsMemberMarkedAsObsolete(node);
		}

		private bool? VisitParentAsExpression(IdentifierNameSyntax node)
		{
			var expression = node.Parent as ExpressionSyntax;
			if (expression != null)
				return expression.Accept(this);
			return null;
		}

		private bool IsMemberMarkedAsObsolete(SyntaxNode expression)
		{
			var info = _semanticModel.GetSymbolInfo(expression);
			if ( info.Symbol == null )
				return false;
			return ContainsAttribute<System.ObsoleteAttribute>(info.Symbol.GetAttributes());
		}

		/// <summary>
		/// Matching needs the two-argument (message, error) constructor and the marker in the
		/// message: [Obsolete("Use X (UnityUpgradable) -&gt; X", true)] matches, while
		/// [Obsolete("Use X")] does not.
		/// </summary>
		private static bool ContainsAttribute<T>(IEnumerable<AttributeData> attributes)
		{
			Type type = typeof(T);
			return attributes.Any(attr =>
			{
				return attr.AttributeClass.ToDisplayString() == type.FullName && attr.ConstructorArguments.Length == 2
					&& attr.ConstructorArguments[0].Value.ToString().Contains("(UnityUpgradable)");
			});
		}

		/// <summary>
		/// Tests and marks in one step, so the first caller gets false and later callers get true.
		/// </summary>
		bool AlreadyVisited(ExpressionSyntax expression) {
			if (seen.Contains (expression))
				return true;
			seen.Add (expression);
			return false;
		}
	}
}
