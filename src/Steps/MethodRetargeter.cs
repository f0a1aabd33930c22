/*
 * Handles retarget rules by swapping a call's receiver with one of its arguments and renaming the
 * method, so 'h.Add(t)' becomes 't.Attach(h)'. The base class has already tried a plain in-place
 * rename before this runs.
 */
using System.Linq;
using APIUpdater.Framework.Configuration;
using CSharpUpdater.Extensions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace CSharpUpdater.Steps
{
	internal class MethodRetargeter : MemberReferenceReplacerBase<MethodRetargetConfig>
	{
		public MethodRetargeter(CSharpUpdaterContext context) : base(context) {}

		protected override void ApplyNonTrivialReplacement(SimpleNameSyntax nodeToReplace, SymbolInfo resolved, MethodRetargetConfig replacement)
		{
			// Only a name reached as receiver.Name inside a call is rewritten. Anything else, such
			// as the method group 'h.Add', is logged and left as written.
			var replacementInvocation = nodeToReplace.Parent.Parent as InvocationExpressionSyntax;
			if (replacementInvocation == null)
			{
				UpdaterContext.Listener.LogInvalidExpressionInMethodRetargeting(nodeToReplace.Parent.ToString(), nodeToReplace.PathAndLocation(), replacement.ToString());
				return;
			}
			var memberToReplace = (MemberAccessExpressionSyntax) replacementInvocation.Expression;
			var argumentToUpdate = replacementInvocation.ArgumentList.Arguments.ElementAt(replacement.ArgumentToReplace);
			
			var firstArgumentLocation = memberToReplace.Expression.GetLocation().GetLineSpan().AsSourceRange();
			// The two moves exchange the receiver's text with the text of the argument at the
			// zero-based index ArgumentToReplace.
			UpdateCollector.Move(firstArgumentLocation,
				argumentToUpdate.AsSourceRange().Start);
			UpdateCollector.Move(argumentToUpdate.AsSourceRange(),
				firstArgumentLocation.Start);
			UpdateCollector.Replace(nodeToReplace.AsSourceRange(), replacement.Target.MemberName);
				
			RequiresAnotherPass |= replacement.ForceUpdateRound;	
		}

		protected override MethodRetargetConfig ConfigFor(MemberReferenceSpec member)
		{
			// SingleOrDefault throws if two retarget rules match the same member.
			return Configuration.MethodRetargets.SingleOrDefault(candidate => candidate.Source.Matches(member));
		}
	}
}
