/*
 * Decides whether an expression might hold a type reference that a namespace move would need to
 * rewrite, by walking it with a Roslyn syntax visitor that returns a three-way result. Callers use
 * only the static entry point, which builds a visitor around the given semantic model and treats
 * only the candidate result as true. Parentheses, casts, invocations and member accesses recurse
 * into their parts and combine the answers.
 */
using System;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace CSharpUpdater.Steps
{
    class CandidateExpressionEvaluator : CSharpSyntaxVisitor<CandidateExpressionEvaluator.ValidationResult>
    {
        private readonly SemanticModel _semanticModel;

        private CandidateExpressionEvaluator(SemanticModel semanticModel)
        {
            _semanticModel = semanticModel;
        }

        /// <summary>
        /// The first member is zero, so it is also what DefaultVisit returns for node kinds without
        /// an override here. Those nodes therefore count as holding no type reference.
        /// </summary>
        internal enum ValidationResult
        {
            NoPossibleTypeReference,
            PotentialCandidate,
            PotentialReferenceAsGenericArgument
        }

        public static bool HasPotentialTypeReferenceToUpdate(ExpressionSyntax expression, SemanticModel semanticModel)
        {
            var evaluator = new CandidateExpressionEvaluator(semanticModel);
            // A bare generic name yields PotentialReferenceAsGenericArgument and so gives false
            // here; that value only matters inside VisitMemberAccessExpression.
            return expression.Accept(evaluator) == ValidationResult.PotentialCandidate;
        }

        public override ValidationResult VisitIdentifierName(IdentifierNameSyntax node)
        {
            var symbolInfo = _semanticModel.GetSymbolInfo(node);
            var symbol = symbolInfo.Symbol ?? symbolInfo.CandidateSymbols.FirstOrDefault();

            // The semantic model would not return the symbol when it is an inaccessible field (private/protected member of a class) and hence this.X or X would fail.
            // This is not a problem for our validation strategy, as we are ok with the symbol being either a namespace or if it cannot be determined.
            if (symbol == null)
                return ValidationResult.PotentialCandidate;

            // Only unresolved or namespace names qualify. A name that binds to a local, a field or
            // a resolved type is rejected, so `list.Count` stops here, while an identifier bound
            // to an error type becomes a candidate.
            if (symbol.Kind == SymbolKind.ErrorType || symbol.Kind == SymbolKind.Namespace)
            {
                return ValidationResult.PotentialCandidate;
            }
            return ValidationResult.NoPossibleTypeReference;
        }

        public override ValidationResult VisitGenericName(GenericNameSyntax node)
        {
            return ValidationResult.PotentialReferenceAsGenericArgument;
        }

        public override ValidationResult VisitTypeOfExpression(TypeOfExpressionSyntax node)
        {
            return ValidationResult.PotentialCandidate;
        }

        public override ValidationResult VisitBinaryExpression(BinaryExpressionSyntax node)
        {
            if (node.IsKind(SyntaxKind.IsExpression) || node.IsKind(SyntaxKind.AsExpression))
            {
                return ValidationResult.PotentialCandidate;
            }
            return ValidationResult.NoPossibleTypeReference;
        }

        public override ValidationResult VisitDefaultExpression(DefaultExpressionSyntax node)
        {
            return ValidationResult.PotentialCandidate;
        }

        public override ValidationResult VisitParenthesizedExpression(ParenthesizedExpressionSyntax node)
        {
            return node.Expression.Accept(this);
        }

        public override ValidationResult VisitCastExpression(CastExpressionSyntax node)
        {
            // Only the target type is examined, so `(Foo)x` depends on whether Foo resolves, not
            // on x.
            return node.Type.Accept(this);
        }

        public override ValidationResult VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
        {
            // A receiver with no type reference, such as a local in `x.Get<Foo>()`, still counts
            // when the member name is generic, since its type arguments may name a moved type;
            // `x.Count` is rejected. Any other receiver result makes the whole access a candidate.
            if (node.Expression.Accept(this) == ValidationResult.NoPossibleTypeReference)
            {
                return node.Name.Accept(this) == ValidationResult.PotentialReferenceAsGenericArgument
                ? ValidationResult.PotentialCandidate : ValidationResult.NoPossibleTypeReference;
            }
            return ValidationResult.PotentialCandidate;
        }

        public override ValidationResult VisitInvocationExpression(InvocationExpressionSyntax node)
        {
            return node.Expression.Accept(this);
        }
    }
}
