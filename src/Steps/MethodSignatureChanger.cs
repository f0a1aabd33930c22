/*
 * Removes configured arguments from calls to methods whose signature has changed, by recording
 * text edits in UpdateCollector rather than rewriting the syntax tree. For each matching call,
 * ProcessInvocation adds braces around an unbraced statement if needed. Then, for each configured
 * index, it deletes the argument if it is a literal, field, parameter or local. If the call sits
 * directly under a property or method declaration, it comments the argument out instead. Otherwise
 * it moves the argument into a temporary variable declared before the statement. A matching method
 * that is referenced but not invoked only gets a warning. ProcessInvocation sets
 * RemovingAllArgsStartingAt and Invocation, which the separator helpers read, so it must run
 * before them.
 */
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core.Replacements;
using APIUpdater.Framework.Log;
using APIUpdater.Framework.Util;
using CSharpUpdater.Extensions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace CSharpUpdater.Steps
{
	class MethodSignatureChanger : UpdaterASTVisitorBase
	{
		public MethodSignatureChanger(CSharpUpdaterContext context)
			: base(context)
		{
		}

		public override void VisitInvocationExpression(InvocationExpressionSyntax node)
		{
			// The base call runs first, so calls nested inside the arguments are visited before
			// this one.
			base.VisitInvocationExpression(node);
			IMethodSymbol resolvedMethod;
			// node.Expression is the callee, such as obj.Foo, and it is what resolves to the
			// method symbol.
			var methodSignatureChangeConfig = ConfiguredUpdateFor(node.Expression, out resolvedMethod);
			if (methodSignatureChangeConfig == null)
				return;
			ProcessInvocation(node, resolvedMethod.Name, methodSignatureChangeConfig.Removals);
			// The flag is OR-ed so that a true value set by an earlier call is never cleared.
			RequiresAnotherPass |= methodSignatureChangeConfig.ForceUpdateRound;
		}

		public override void VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
		{
			base.VisitMemberAccessExpression(node);
			// A member access that is the callee of an invocation is handled by
			// VisitInvocationExpression; what gets past this check is, for example, a method group
			// used as a delegate.
			if (node.Parent.IsKind(SyntaxKind.InvocationExpression))
				return;
			IMethodSymbol resolvedMethod;
			var methodSignatureChangeConfig = ConfiguredUpdateFor(node, out resolvedMethod);
			if (methodSignatureChangeConfig == null)
				return;
			UpdaterContext.Listener.Log(LogLevel.Warning, "{0}: delegates to method '{1}' cannot be automatically updated (signature change). Please, fix this manually.", node.PathAndLocation(), resolvedMethod);
		}

		private MethodSignatureChangeConfig ConfiguredUpdateFor(ExpressionSyntax expression, out IMethodSymbol resolvedMethod)
		{
			// Returns null when the expression does not resolve to a symbol or no configured
			// change matches it; SingleOrDefault throws if more than one change matches.
			var symbolInfo = SymbolInfoFor(expression);
			resolvedMethod = symbolInfo.Symbol as IMethodSymbol;
			if (symbolInfo.Symbol == null)
				return null;
			var candidate = symbolInfo.Symbol.AsMemberReferenceSpec();
			return Configuration.MethodSignatureChanges.SingleOrDefault(signatureChange => signatureChange.Source.Matches(candidate));
		}

		private void ProcessInvocation(InvocationExpressionSyntax invocation, string methodName, IEnumerable<int> removals)
		{
			RemovingAllArgsStartingAt = Utils.StartIndexForSequentialArgumentsRemoval(invocation.ArgumentList.Arguments.Count, removals);
			Invocation = invocation;
			WrapStatementsInBlockIfNeeded(invocation.Expression);
			// The nearest enclosing node of these kinds marks where temporaries holding hoisted
			// arguments are placed.
			var statement = invocation.FirstAncestorOrSelf<SyntaxNode>(ancestor =>
				ancestor.Kind() == SyntaxKind.VariableDeclaration
				|| ancestor.Kind() == SyntaxKind.ExpressionStatement
				|| ancestor.Kind() == SyntaxKind.ForEachStatement
				|| ancestor.Kind() == SyntaxKind.IfStatement
				|| ancestor.Kind() == SyntaxKind.YieldReturnStatement
				|| ancestor.Kind() == SyntaxKind.PropertyDeclaration
				|| ancestor.Kind() == SyntaxKind.SwitchStatement
				|| ancestor.Kind() == SyntaxKind.ReturnStatement
				|| ancestor.Kind() == SyntaxKind.MethodDeclaration
				);
			// True only when no enclosing statement of the listed kinds was found before reaching
			// the property or method declaration, so there is no statement to put a temporary in
			// front of.
			var belongsToTopLevelExpressionStatement =
				statement.IsKind(SyntaxKind.PropertyDeclaration)
				|| statement.IsKind(SyntaxKind.MethodDeclaration);

			var statementStart = statement.AsSourceRange().Start;
			// Indices refer to the original argument list, because every edit is recorded against
			// original source positions instead of a changed tree.
			foreach (var arg in removals)
			{
				RemoveArgument(statementStart, invocation.ArgumentList, arg, methodName, belongsToTopLevelExpressionStatement);
			}
		}

		private void WrapStatementsInBlockIfNeeded(SyntaxNode statementToWrap)
		{
			// Walks up from the callee to the first enclosing statement of these kinds.
			for (; statementToWrap != null; statementToWrap = statementToWrap.Parent)
				if (statementToWrap.IsKind(SyntaxKind.ExpressionStatement) ||
					statementToWrap.IsKind(SyntaxKind.LocalDeclarationStatement) ||
					statementToWrap.IsKind(SyntaxKind.SwitchStatement) ||
					statementToWrap.IsKind(SyntaxKind.IfStatement) ||
					statementToWrap.IsKind(SyntaxKind.ReturnStatement) ||
					statementToWrap.IsKind(SyntaxKind.ForEachStatement) ||
					statementToWrap.IsKind(SyntaxKind.YieldReturnStatement))
					break;

			if (statementToWrap == null)
				return; //We might just be in a field declaration (for example)
			// Inside a block or switch section, declarations inserted before the statement already
			// share its scope; an embedded statement such as the body of `if (x) Foo(a);` needs
			// braces so the inserted temporary stays inside that branch.
			if (statementToWrap.Parent.IsKind(SyntaxKind.Block) || statementToWrap.Parent.IsKind(SyntaxKind.SwitchSection))
				return;

			var nodeRange = statementToWrap.AsSourceRange();

			UpdateCollector.Insert(new SourcePosition(nodeRange.Start.Line, nodeRange.Start.Column - 1), " {");
			UpdateCollector.Insert(new SourcePosition(nodeRange.End.Line, nodeRange.End.Column + 1), " }");
		}

		public int RemovingAllArgsStartingAt { get; private set; }

		public InvocationExpressionSyntax Invocation { get; set; }

		private void RemoveArgument(SourcePosition insertLocation, ArgumentListSyntax arguments, int argIndexToRemove, string baseName, bool commentOutParamsWithPossibleSideEffect)
		{
			// ElementAt throws if a configured index is beyond the number of arguments at this
			// call.
			var toBeRemoved = arguments.Arguments.ElementAt(argIndexToRemove);
			if (HasNoSideEffect(toBeRemoved))
			{
				RemoveSideEffectFreeArgument(argIndexToRemove, toBeRemoved, arguments);
			}
			else if (commentOutParamsWithPossibleSideEffect)
				CommentOutArgument(toBeRemoved, arguments, argIndexToRemove);
			else
				RemoveArgumentKeepingPossibleSideEffects(toBeRemoved, arguments.Arguments.Count, argIndexToRemove, baseName, insertLocation);
		}

		private void CommentOutArgument(ArgumentSyntax toBeRemoved, ArgumentListSyntax arguments, int toBeRemovedIndex)
		{
			// The argument list's child tokens are '(' followed by the commas, then ')', so the
			// token at index i is the comma before argument i; in Foo(a, b, c), index 2 gives the
			// second comma, and removal starts there.
			var removalStart = toBeRemoved != arguments.Arguments.First()
				? arguments.ChildTokens().ElementAt(toBeRemovedIndex).AsSourceRange().Start
				: toBeRemoved.AsSourceRange().Start;
			var removalEnd = toBeRemoved.AsSourceRange().End;
			// For a first argument that has others after it, the range runs up to just before the
			// next argument and so covers its trailing comma: removing a from Foo(a, b) leaves
			// Foo(b).
			if (toBeRemoved == arguments.Arguments.First())
				if (toBeRemoved != arguments.Arguments.Last())
				{
					var positionAfterArgSeparator = arguments.Arguments.ElementAt(toBeRemovedIndex + 1).AsSourcePosition();
					removalEnd = new SourcePosition(positionAfterArgSeparator.Line, positionAfterArgSeparator.Column - 1);
				}
			UpdateCollector.Insert(removalStart, "/*APIUpdater: ");
			UpdateCollector.Insert(new SourcePosition(removalEnd.Line, removalEnd.Column + 1), "*/");
		}

		private void RemoveSideEffectFreeArgument(int toBeRemovedIndex, ArgumentSyntax toBeRemoved, ArgumentListSyntax arguments)
		{
			var removalStart = toBeRemoved != arguments.Arguments.First()
				? arguments.ChildTokens().ElementAt(toBeRemovedIndex).AsSourceRange().Start
				: toBeRemoved.AsSourceRange().Start;
			var removalEnd = toBeRemoved.AsSourceRange().End;
			if (toBeRemoved == arguments.Arguments.First())
				if (toBeRemoved != arguments.Arguments.Last())
				{
					var positionAfterArgSeparator = arguments.Arguments.ElementAt(toBeRemovedIndex + 1).AsSourcePosition();
					removalEnd = new SourcePosition(positionAfterArgSeparator.Line, positionAfterArgSeparator.Column - 1);
				}
			UpdateCollector.Remove(new SourceRange(removalStart, removalEnd));
		}

		private void RemoveArgumentKeepingPossibleSideEffects(ArgumentSyntax argToRemove, int argumentCount, int argIndexToRemove, string name, SourcePosition position)
		{
			// The span is widened by one column so the moved text includes the argument's last
			// character.
			var tokenSpan = argToRemove.GetLocation().GetLineSpan().AsSourceRange();
			tokenSpan = new SourceRange(tokenSpan.Start, new SourcePosition(tokenSpan.End.Line, tokenSpan.End.Column + 1));
			var tmpVariableName = UniqueNameProvider.Instance.MakeName(name, tokenSpan.Start.Line, tokenSpan.Start.Column);
			// The argument text goes to the start of the enclosing statement and is framed as `var
			// <name> = ...; `, so an expression such as Bar() in Foo(a, Bar()) is still evaluated
			// before the call.
			var move = UpdateCollector.Move(tokenSpan, position);
			move.InclusiveRange = false;
			UpdateCollector.Insert(tokenSpan.Start, "var " + tmpVariableName + " = ");
			UpdateCollector.Insert(tokenSpan.End, "; ");
			RemoveArgumentSeparator(argToRemove, argumentCount, argIndexToRemove);
		}

		private void RemoveArgumentSeparator(ArgumentSyntax argToRemove, int argumentCount, int argIndexToRemove)
		{
			if (HasNoSeparatorLeftToRemove(argumentCount, argIndexToRemove))
				return;
			var rangeToCleanup = ExtraSourceCodeRangeToCleanup(argToRemove, argumentCount, argIndexToRemove);

			UpdateCollector.Remove(rangeToCleanup);
		}

		private bool HasNoSeparatorLeftToRemove(int argumentCount, int index)
		{
			// && binds tighter than ||, so this is true when the call has a single argument, or
			// when index 0 is also where sequential removal starts.
			return argumentCount == 1 || index == RemovingAllArgsStartingAt && index == 0;
		}

		private SourceRange ExtraSourceCodeRangeToCleanup(ArgumentSyntax argToRemove, int argumentCount, int argIndexToRemove)
		{
			// For a later argument, the range runs from the comma before it up to the argument's
			// start, because the argument text itself has already been moved.
			if (argIndexToRemove > 0)
			{
				return RangeFromPreviousParameterTo(argToRemove, argIndexToRemove);
			}
			// We want to include the comma, or else we'll have something like Foo(,) when we remove the last parameter from say Foo(a,)
			var end = argIndexToRemove + 1 >= argumentCount
				? Invocation.ArgumentList.Arguments.ElementAt(argIndexToRemove).GetLocation().GetLineSpan().EndLinePosition.AsSourcePositionOffsetedByOne()
				: Invocation.ArgumentList.Arguments.ElementAt(argIndexToRemove + 1).GetLocation().GetLineSpan().StartLinePosition.AsSourcePositionOffsetedByOne();

			// For index 0, the token at index 1 is the comma after the first argument, so the
			// range runs from that comma to the position computed above.
			var tokens = Invocation.ArgumentList.ChildTokens();
			var position = tokens.ElementAt(argIndexToRemove + 1).AsSourceRange().Start;
			return new SourceRange(position, end);
		}

		private SourceRange RangeFromPreviousParameterTo(ArgumentSyntax argToRemove, int index)
		{
			var start = Invocation.ArgumentList.ChildTokens().ElementAt(index).AsSourceRange().Start;
			var argToRemoveStart = argToRemove.AsSourcePosition();
			var end = new SourcePosition(argToRemoveStart.Line, argToRemoveStart.Column - 1);
			return new SourceRange(start, end);
		}

		private bool HasNoSideEffect(ArgumentSyntax argument)
		{
			// Literals and plain references to fields, parameters or locals count as free of side
			// effects; calls, property accesses and unresolved expressions do not, so they are
			// kept.
			var literalExpressionSyntax = argument.Expression as LiteralExpressionSyntax;
			if (literalExpressionSyntax != null)
				return true;
			var symbolInfo = SymbolInfoFor(argument.Expression);
			return symbolInfo.Symbol != null && (symbolInfo.Symbol.Kind == SymbolKind.Field || symbolInfo.Symbol.Kind == SymbolKind.Parameter || symbolInfo.Symbol.Kind == SymbolKind.Local);
		}
	}
}
