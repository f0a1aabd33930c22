/*
 * Provides the common base for update steps. It walks syntax nodes but not tokens or trivia, and
 * it records the name of each using directive it passes. It also exposes the context's
 * configuration, update collector and compilation. Symbol lookups go through one cached semantic
 * model and can log a warning when resolution fails. RequiresAnotherPass starts false and is
 * raised by derived steps.
 */
using System.Collections.Generic;
using System.Diagnostics;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core.Replacements;
using APIUpdater.Framework.Log;
using CSharpUpdater.Extensions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace CSharpUpdater.Steps
{
	internal class UpdaterASTVisitorBase : CSharpSyntaxWalker
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private HashSet<string> _usings;
		protected CSharpUpdaterContext UpdaterContext;
		private SemanticModel _semanticModel;
		public bool RequiresAnotherPass;

		internal UpdaterASTVisitorBase(CSharpUpdaterContext context) : base(SyntaxWalkerDepth.Node)
		{
			Usings = new HashSet<string>();
			UpdaterContext = context;
		}

		public override void VisitUsingDirective(UsingDirectiveSyntax node)
		{
			base.VisitUsingDirective(node);
			// Usings grow as directives are walked, so a lookup only sees the directives visited
			// before it; top-of-file directives are visited before the code that follows them.
			Usings.Add(node.Name.ToString());
		}

		/// <summary>
		/// Unlike SymbolInfoFor, this never logs a resolution failure.
		/// </summary>
		protected SymbolInfo TypeSymbolInfoFor(ExpressionSyntax expression)
		{
			return SymbolInfoFor(expression, false);
		}

		protected SymbolInfo SymbolInfoFor(ExpressionSyntax expression)
		{
			return SymbolInfoFor(expression, true);
		}

		private SymbolInfo SymbolInfoFor(ExpressionSyntax expression, bool reportFailuresIfNotAMember)
		{
			var semanticModel = GetSemanticModel(expression.SyntaxTree);
			var info = semanticModel.GetSymbolInfo(expression);
			if (reportFailuresIfNotAMember)
				ReportIfResolutionFailed(info, expression);
			return info;
		}

		/// <summary>
		/// The model is built for the first tree requested and returned for every later call, so an
		/// instance serves one syntax tree.
		/// </summary>
		protected SemanticModel GetSemanticModel(SyntaxTree syntaxTree)
		{
			if (_semanticModel == null)
				_semanticModel = Compilation.GetSemanticModel(syntaxTree, false);
			return _semanticModel;
		}

		/// <summary>
		/// No warning is logged when a symbol resolved, when resolution failed only on overload
		/// choice or accessibility, or when the expression involves an upgradable obsolete member.
		/// _semanticModel is already set at this point because SymbolInfoFor called
		/// GetSemanticModel first.
		/// </summary>
		private void ReportIfResolutionFailed(SymbolInfo symbolInfo, ExpressionSyntax expression)
		{
			if (symbolInfo.Symbol != null)
				return;
			if (symbolInfo.CandidateReason == CandidateReason.OverloadResolutionFailure || symbolInfo.CandidateReason == CandidateReason.Inaccessible)
				return;
			if (!RoslynResolutionFailureHelper.HasReferencesToObsoleteMembers(expression, UpdaterContext, _semanticModel))
			{
				UpdaterContext.Listener.Log(LogLevel.Warning,
					"Failed to resolve '{0}' expression : {1}. This may cause expected updates to not be applied.",
					expression, expression.PathAndLocation());
			}
		}

		protected HashSet<string> Usings
		{
			get { return _usings; }
			private set { _usings = value; }
		}

		protected IConfigurationProvider Configuration
		{
			get { return UpdaterContext.Configuration; }
		}

		protected IUpdateCollector<object> UpdateCollector
		{
			get { return UpdaterContext.Collector; }
		}

		protected CSharpCompilation Compilation
		{
			get { return UpdaterContext.Compilation; }
		}
	}
}
