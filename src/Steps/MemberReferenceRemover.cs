/*
 * Removes calls to methods listed in MemberReferencesToRemove. Three entry points cover
 * target.Method(...), target?.Method(...) and a bare Method(...) brought in by using static. Each
 * entry point supplies the target expression, the invoked name, the invocation and where the
 * removal begins. ReplaceIfRequired resolves the name, matches it against the configuration, and
 * queues text edits into UpdateCollector. When the call has arguments, these are first rewritten
 * into local variable declarations, with a brace-wrapped statement if needed. The target is then
 * walked by a MemberReferenceRemoverVisitor.
 */
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core.Replacements;
using CSharpUpdater.Extensions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using System.Linq;

namespace CSharpUpdater.Steps
{
    class MemberReferenceRemover : UpdaterASTVisitorBase
    {
        public MemberReferenceRemover(CSharpUpdaterContext context) : base(context)
        {
        }

        public override void VisitInvocationExpression(InvocationExpressionSyntax node)
        {
            // Visiting children first means nested calls inside this invocation are handled before
            // the outer one.
            base.VisitInvocationExpression(node);

            var invoked = SymbolInfoFor(node);

            if (!IsMethodDeclaredInStaticallyImportedType(node, invoked))
                return;

            // Expression was checked to be an identifier, so FirstAncestorOrSelf returns that same
            // identifier. The target and the name are therefore one node, and removal starts at
            // its first character.
            ReplaceIfRequired(node, node.Expression, node.Expression.FirstAncestorOrSelf<SimpleNameSyntax>(), node, node.Expression.GetLocation().GetLineSpan().StartLinePosition);
        }

        public override void VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
        {
            base.VisitMemberAccessExpression(node);

            // Parent is null when the member access is not called directly, for example a method
            // group or property access, and ReplaceIfRequired then does nothing. Removal starts at
            // the member name, after the dot.
            ReplaceIfRequired(node, node.Expression, node.Name, node.Parent as InvocationExpressionSyntax, node.Name.GetLocation().GetLineSpan().StartLinePosition);
        }

        public override void VisitConditionalAccessExpression(ConditionalAccessExpressionSyntax node)
        {
            base.VisitConditionalAccessExpression(node);

            var invocation = node.WhenNotNull as InvocationExpressionSyntax;
            if (invocation == null)
                return;

            var member = invocation.Expression as MemberBindingExpressionSyntax;
            if (member == null)
                return;

            // Removal starts just after the "?" token, so the member binding and its call are what
            // get removed.
            var startOfMemberToRemove = node.OperatorToken.GetLocation().GetLineSpan().EndLinePosition;
            ReplaceIfRequired(node, node.Expression, member.Name, invocation, startOfMemberToRemove);
        }

        static bool IsMethodDeclaredInStaticallyImportedType(InvocationExpressionSyntax node, SymbolInfo invoked)
        {
            // Only a bare identifier call, such as Abs(x), can come from a static import;
            // qualified calls go through VisitMemberAccessExpression.
            if (!node.Expression.IsKind(SyntaxKind.IdentifierName))
                return false;

            if (invoked.Symbol == null || !invoked.Symbol.IsStatic)
                return false;

            var compilationUnit = node.SyntaxTree.GetCompilationUnitRoot();
            // Compares text, so a using static System.Math; line matches Abs(x) only when the
            // written name equals the type's display string "System.Math".
            return compilationUnit.Usings.Any(u => u.StaticKeyword.IsKind(SyntaxKind.StaticKeyword) && u.Name.ToString() == invoked.Symbol.ContainingSymbol.ToDisplayString());
        }

        void ReplaceIfRequired(ExpressionSyntax node, ExpressionSyntax target, SimpleNameSyntax name, InvocationExpressionSyntax invocation, LinePosition startOfMemberToRemove)
        {
            if (invocation == null)
                return;

            var memberSymbol = SymbolInfoFor(name);
            // Only methods qualify; a matched property or field is left alone.
            if (memberSymbol.Symbol == null || memberSymbol.Symbol.Kind != SymbolKind.Method)
                return;

            var other = memberSymbol.Symbol.AsMemberReferenceSpec();

            var recorded = Configuration.MemberReferencesToRemove.SingleOrDefault(candidate => candidate.Source.Matches(other));

            if (recorded == null)
                return;

            // Arguments are turned into declarations before the member reference is removed.
            ExpandArgumentsAsNeeded(memberSymbol, invocation);
            RemoveMemberReferenceAndKeepTargetExpressionIfRequired(target, node, name.Identifier, invocation, startOfMemberToRemove);

            // Another pass runs when any matched rule asks for it.
            RequiresAnotherPass |= recorded.ForceUpdateRound;
        }

        void RemoveMemberReferenceAndKeepTargetExpressionIfRequired(ExpressionSyntax target, ExpressionSyntax start, SyntaxToken identifier, InvocationExpressionSyntax invocationToRemove, LinePosition startOfMemberToRemove)
        {
            var syntaxWalker = new MemberReferenceRemoverVisitor(start, startOfMemberToRemove, identifier, invocationToRemove, UpdateCollector, GetSemanticModel(start.SyntaxTree));
            target.Accept(syntaxWalker);
        }

        void ExpandArgumentsAsNeeded(SymbolInfo member, InvocationExpressionSyntax invocation)
        {
            // An empty argument list needs no declarations, so no braces or edits are added.
            if (!invocation.ArgumentList.Arguments.Any())
                return;

            WrapStatementsInBlockIfNeeded(invocation);
            AddArgumentsTo(invocation.ArgumentList, member.Symbol.Name);
        }

        void WrapStatementsInBlockIfNeeded(SyntaxNode invocation)
        {
            // A call used as a field initializer or lambda body has no expression statement to
            // wrap.
            var statement = invocation.FirstAncestorOrSelf<ExpressionStatementSyntax>();
            if (statement == null)
                return;
            // A statement that is the unbraced body of an if or loop would, once split into
            // several declarations, leave all but the first outside that body, so it is wrapped in
            // braces.
            if (statement.Parent.IsKind(SyntaxKind.Block))
                return;

            var location = statement.AsSourceRange();
            UpdateCollector.Insert(location.Start, "{");
            UpdateCollector.Insert(new SourcePosition(location.End.Line, location.End.Column + 1), "}");
        }

        /// <summary>
        /// Walks the list's tokens and arguments in order. Each argument's preceding token is
        /// replaced: "(" becomes "var n1 = " and each "," becomes "; var n2 = ". The closing ")" is
        /// then removed, so (a, b) turns into var n1 = a; var n2 = b. The statement's own semicolon
        /// ends the last declaration.
        /// </summary>
        void AddArgumentsTo(ArgumentListSyntax argumentList, string namePrefix)
        {
            // The first child is always the "(" token, so previousSibling is set before any
            // argument is reached.
            SyntaxNodeOrToken previousSibling = null;

            foreach (var argument in argumentList.ChildNodesAndTokens())
            {
                if (argument.IsToken)
                {
                    previousSibling = argument;
                    continue;
                }

                // Value arguments
                var lineSpan = argument.GetLocation().GetLineSpan().StartLinePosition;
                // The name is built from the method name and the argument's position, which keeps
                // declarations from different arguments and calls distinct.
                var name = UniqueNameProvider.Instance.MakeName(namePrefix, lineSpan.Line, lineSpan.Character);

                if (previousSibling.IsKind(SyntaxKind.CommaToken))
                {
                    UpdateCollector.Replace(previousSibling.GetLocation().GetLineSpan().AsSourceRange(), $"; var {name} = ");
                    continue;
                }

                UpdateCollector.Replace(previousSibling.GetLocation().GetLineSpan().AsSourceRange(), $"var {name} = ");
            }

            UpdateCollector.Remove(argumentList.GetLastToken().AsSourceRange());
        }
    }
}
