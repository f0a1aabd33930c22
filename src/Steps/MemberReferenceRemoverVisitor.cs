/*
 * Rewrites the source around an invocation whose member reference is being removed, choosing the
 * edit by the kind of syntax node that forms the invocation's target. For a bare name, or a name
 * qualified only by a namespace, the text from the start of the whole expression up to the call's
 * end point is removed. For other handled targets (value member access, object creation, call,
 * parenthesized, cast, element access, conditional call), the target is kept and captured into a
 * new local, and the member part is replaced. Every edit goes to the update collector as a range
 * or an insertion; the visitor changes no syntax tree itself.
 */
using System.Linq;
using APIUpdater.Framework.Core.Replacements;
using CSharpUpdater.Extensions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

namespace CSharpUpdater.Steps
{
	class MemberReferenceRemoverVisitor : CSharpSyntaxVisitor 
	{
		/// <summary>
		/// Start of the full expression: removals begin here, and its position also seeds the
		/// temporary variable's name.
		/// </summary>
		private ExpressionSyntax m_WholeExpressionStart;
		private InvocationExpressionSyntax m_InvocationToRemove;
		private SyntaxToken m_Identifier;
                /// <summary>
                /// Where the member's own text begins; the replacement in
                /// RemoveAndAssignTargetExpression starts here, so the target text before it
                /// survives.
                /// </summary>
                LinePosition m_StartOfMemberToRemove;
		private SemanticModel m_SemanticModel;
		private readonly IUpdateCollector<object> m_UpdateCollector;

		public MemberReferenceRemoverVisitor(ExpressionSyntax wholeExpressionStart, LinePosition startOfMemberToRemove, SyntaxToken identifier, InvocationExpressionSyntax invocationToRemove, IUpdateCollector<object> updateCollector, SemanticModel semanticModel)
		{
			m_StartOfMemberToRemove = startOfMemberToRemove;
			m_WholeExpressionStart = wholeExpressionStart;
			m_UpdateCollector = updateCollector;
			m_Identifier = identifier;
			m_InvocationToRemove = invocationToRemove;
			m_SemanticModel = semanticModel;
		}

		public override void VisitIdentifierName(IdentifierNameSyntax node)
                {
                    var endLocation = InvocationExpressionEndLocationFor();
                    
                    // Roslyn line positions are zero-based, so one is added to the line while the
                    // character is passed unchanged; the end point comes from
                    // InvocationExpressionEndLocationFor.
                    m_UpdateCollector.Remove(new SourceRange(m_WholeExpressionStart.AsSourcePosition(), new SourcePosition(endLocation.Line + 1, endLocation.Character)));
		}

		public override void VisitMemberAccessExpression(MemberAccessExpressionSyntax node)
		{
			var symbolInfo = m_SemanticModel.GetSymbolInfo(node.Expression);
			if (symbolInfo.Symbol == null) return;

			// A namespace prefix holds no value worth keeping, so the whole qualified call is
			// dropped just as in VisitIdentifierName.
			if (symbolInfo.Symbol.Kind == SymbolKind.Namespace)
			{
				var endLocation = InvocationExpressionEndLocationFor();
				m_UpdateCollector.Remove(new SourceRange(m_WholeExpressionStart.AsSourcePosition(), new SourcePosition(endLocation.Line + 1, endLocation.Character)));
			}
			else
			{
				RemoveAndAssignTargetExpression(node);
			}
		}

		public override void VisitObjectCreationExpression(ObjectCreationExpressionSyntax node)
		{
			RemoveAndAssignTargetExpression(node);
		}

		public override void VisitInvocationExpression(InvocationExpressionSyntax node)
		{
			RemoveAndAssignTargetExpression(node);
		}

		public override void VisitParenthesizedExpression(ParenthesizedExpressionSyntax node)
		{
			RemoveAndAssignTargetExpression(node);
		}

                public override void VisitCastExpression(CastExpressionSyntax node)
                {
                    RemoveAndAssignTargetExpression(node);
                }

                public override void VisitConditionalAccessExpression(ConditionalAccessExpressionSyntax node)
                {
                    base.VisitConditionalAccessExpression(node);
                    
                    // Only a conditional access whose not-null part is a call, as in a?.M(), gets
                    // the temporary-variable rewrite; other conditional forms produce no edit
                    // here.
                    var invocation = node.WhenNotNull as InvocationExpressionSyntax;

                    if (invocation != null)
                        RemoveAndAssignTargetExpression(node);
                }
                
                public override void VisitElementAccessExpression(ElementAccessExpressionSyntax node)
                {
                    RemoveAndAssignTargetExpression(node);
                }
		
                private void RemoveAndAssignTargetExpression(ExpressionSyntax toBeRemoved)
                {
                    bool parentInvocationHasParams;
                    var startForParent = m_StartOfMemberToRemove;
                    var endForParent = InvocationExpressionEndLocationFor(out parentInvocationHasParams);
                    
                    // With arguments, the replaced range stops at the argument list, so "; " ends
                    // the new declaration and the parenthesized arguments remain after it; with no
                    // arguments, the empty call is removed entirely and nothing is inserted in its
                    // place.
                    var varSeparator = parentInvocationHasParams ? "; " : string.Empty;
                    
                    var rangeForParent = new SourceRange(startForParent.Line + 1, startForParent.Character, endForParent.Line + 1, endForParent.Character);
                    m_UpdateCollector.Replace(rangeForParent, varSeparator);

                    //Insert tempVar
                    var linePositionForRemoved = m_WholeExpressionStart.GetLocation().GetLineSpan().StartLinePosition;
                    var tempVarName = UniqueNameProvider.Instance.MakeName(m_Identifier.ValueText, linePositionForRemoved.Line, linePositionForRemoved.Character);

                    // Inserting at the start of the kept target turns it into the initializer of a
                    // new local, for example "var n = " placed before obj.
                    m_UpdateCollector.Insert(toBeRemoved.AsSourcePosition(), "var " + tempVarName + " = ");
                }
                
		private LinePosition InvocationExpressionEndLocationFor()
		{
		    return InvocationExpressionEndLocationFor(out _);
		}

   		private LinePosition InvocationExpressionEndLocationFor(out bool parentInvocationHasParams)
		{
            // With arguments, the end is the start of the argument list, so the arguments stay in
            // the text; with none, the end is just past the closing parenthesis.
            parentInvocationHasParams = m_InvocationToRemove.ArgumentList.Arguments.Any();

		    var fileSpan = m_InvocationToRemove.ArgumentList.GetLocation().GetLineSpan();
		    return parentInvocationHasParams ? fileSpan.StartLinePosition : fileSpan.EndLinePosition;
		}
	}
}
