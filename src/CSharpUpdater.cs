/*
 * Rewrites C# sources to follow the API changes in the configuration. RunUpdater parses all inputs
 * and compiles them together against the given references, logging compiler errors. It then runs a
 * chain of syntax visitors over each selected tree, each tree with its own CSharpUpdaterContext
 * whose collector gathers edits. Those edits are applied to the tree's text and written back into
 * the matching SourceFile. Only edited files are returned.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core;
using APIUpdater.Framework.Log;
using CSharpUpdater.Steps;
using SyntaxFactory = Microsoft.CodeAnalysis.CSharp.SyntaxFactory;
using System.IO;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace CSharpUpdater
{
    public class CSharpUpdater : APIUpdaterBase
    {
        /// <summary>
        /// When false, only files with non-hidden compiler diagnostics are visited; when true,
        /// every file is.
        /// </summary>
        private bool forceUpdate;
        
        public CSharpUpdater(IConfigurationProvider configurationProvider) : this(configurationProvider, false)
        {
        }

        public CSharpUpdater(IConfigurationProvider configurationProvider, bool forceUpdate ) : base(configurationProvider)
        {
            this.forceUpdate = forceUpdate;
        }

        protected override IEnumerable<SourceFile> RunUpdater(SourceFile[] inputs, UpdaterParameters parameters)
        {
            var logger = new ConsoleUpdateListener(LogLevel.Progress, "Script Updater");
            var updatedSources = new List<SourceFile>();
            var syntaxTrees = ParseSyntaxTrees(inputs, parameters);
            var compilation = CreateCSharpCompilationFrom(syntaxTrees.Keys, parameters, logger);

            // Files are matched by file name without folder, so same-named inputs in different
            // folders are all kept when any one of them has a diagnostic; a null filter keeps
            // every tree.
            ISet<string> syntaxTreeFilter = null;
            if (!forceUpdate)
            {
                syntaxTreeFilter = new SortedSet<string>(

                    compilation.GetDiagnostics().Where(d => d.Location.IsInSource
                                                                && d.Severity != DiagnosticSeverity.Hidden)
                                   .Select(d => Path.GetFileName(d.Location.SourceTree.FilePath)));
            }
            foreach (SyntaxTree syntaxTree in compilation.SyntaxTrees)
            {
                if (syntaxTreeFilter != null
                    && !syntaxTreeFilter.Contains(Path.GetFileName(syntaxTree.FilePath)))
                {
                    continue;
                }

                // Context and pipeline are built anew for each tree, so edits never carry over
                // between files; BuildPipeline is a lazy iterator, so each enumeration creates
                // fresh step instances.
                var updaterContext = new CSharpUpdaterContext(compilation, Configuration, logger);
                var pipeline = BuildPipeline(updaterContext);
                foreach (var step in pipeline)
                {
                    step.Visit(syntaxTree.GetRoot());
                    // Within this run the flag stays set once any step on any tree asks for
                    // another pass.
                    RequiresMorePasses |= step.RequiresAnotherPass;
                    // Skips the remaining steps for this tree, but edits collected before the
                    // error are still applied below.
                    if (updaterContext.State == APIUpdaterState.NonRecoverableError) break;
                }

                // Trees with no recorded edits are left out of the result.
                if (updaterContext.Collector.Count == 0) continue;

                // Recorded edits use 1-based line and column positions, which the document turns
                // into offsets into the tree's current text.
                syntaxTrees[syntaxTree].Contents =
                    updaterContext.Collector.ApplyOn(new RoslynCSharpDocument(syntaxTree.ToString()), null);

                updatedSources.Add(syntaxTrees[syntaxTree]);
            }

            return updatedSources;
        }

        private CSharpCompilation CreateCSharpCompilationFrom(IEnumerable<SyntaxTree> trees, UpdaterParameters parameters, ConsoleUpdateListener logger)
        {
            CSharpCompilationOptions options = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary);
            // The "unsafe" feature allows unsafe code when its value is "+" or blank; any other
            // value turns it off, and without the key the compiler default applies.
            if (parameters.Features.ContainsKey("unsafe"))
            {
                var unsafeOption = parameters.Features["unsafe"];
                options = options.WithAllowUnsafe(unsafeOption == "+" || string.IsNullOrWhiteSpace(unsafeOption));
            }
            // Built as a library, so no entry point is required.
            CSharpCompilation compilation = CSharpCompilation.Create("APIUpdater-CSharp", trees, AssemblyReferencesFrom(parameters.References), options);
            ReportCompilerErrors(compilation, logger);
            return compilation;
        }

        private static Dictionary<SyntaxTree, SourceFile> ParseSyntaxTrees(SourceFile[] inputs, UpdaterParameters parameters)
        {
            // Parses as C# 7.1, with parameters.Defines as preprocessor symbols; each tree keeps
            // its input's file name as path, which the diagnostic filter uses.
            var options = new CSharpParseOptions(LanguageVersion.CSharp7_1, DocumentationMode.Parse, SourceCodeKind.Regular, parameters.Defines);
            var syntaxTrees = new SyntaxTree[inputs.Length];
            Parallel.For(0, inputs.Length, index => syntaxTrees[index] = SyntaxFactory.ParseSyntaxTree(inputs[index].Contents, options, inputs[index].FileName));
            var syntaxTreeToSourceFileMapping = new Dictionary<SyntaxTree, SourceFile>(inputs.Length);
            // Keys are the tree objects themselves, so RunUpdater finds each SourceFile by tree
            // identity.
            for (int i = 0; i < inputs.Length;++i) syntaxTreeToSourceFileMapping[syntaxTrees[i]] = inputs[i];
            return syntaxTreeToSourceFileMapping;
        }

        private void ReportCompilerErrors(CSharpCompilation compilation, ConsoleUpdateListener logger)
        {
            // Only errors are logged, minus those whose message carries the marker checked here.
            var compilerErrors = compilation.GetDiagnostics().Where(err =>
                                                                            err.Severity == DiagnosticSeverity.Error
                                                                            && !err.GetMessage().Contains("(UnityUpgradable)"));
            if (!compilerErrors.Any()) return;

            foreach (var compilerError in compilerErrors)
            {
                logger.Log(LogLevel.Error, "{0}", compilerError);
            }
        }

        private IEnumerable<MetadataReference> AssemblyReferencesFrom(IEnumerable<string> references)
        {
            return references.Select(assemblyPath => MetadataReference.CreateFromFile(assemblyPath));
        }

        private IEnumerable<UpdaterASTVisitorBase> BuildPipeline(CSharpUpdaterContext updateContext)
        {
            // Steps run in this fixed order, and a step is added only when its configuration list
            // has entries.
            if (Configuration.MoveToNamespace.Any())
            {
                yield return new NamespaceChanger(updateContext);
            }
            if (Configuration.MethodRetargets.Any())
            {
                yield return new MethodRetargeter(updateContext);
            }
            if (Configuration.MemberReferencesToReplace.Any())
            {
                yield return new MemberReferenceReplacer(updateContext);
            }
            if (Configuration.TypesToReplace.Any())
            {
                yield return new TypeReferenceReplacer(updateContext);
            }
            if (Configuration.PropertiesToReplace.Any())
            {
                yield return new DeprecatedGetComponentPropertyShortcutUpdater(updateContext);
            }
            if (Configuration.StringBasedMethodsToReplace.Any())
            {
                yield return new StringBasedAddComponentReplacer(updateContext);
            }
            if (Configuration.MemberReferencesToRemove.Any())
            {
                yield return new MemberReferenceRemover(updateContext);
            }
            if (Configuration.MethodSignatureChanges.Any())
            {
                yield return new MethodSignatureChanger(updateContext);
            }
        }
    }
}
