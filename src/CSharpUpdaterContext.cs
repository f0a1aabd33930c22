/*
 * Carries the per-tree state the update steps share: the compilation for semantic lookups, the
 * console listener, and a fresh ReplacementCollector for the edits they record. The setters are
 * private, so all three stay fixed after construction.
 */
using APIUpdater.Framework.Configuration;
using APIUpdater.Framework.Core;
using APIUpdater.Framework.Log;
using Microsoft.CodeAnalysis.CSharp;

namespace CSharpUpdater
{
    public class CSharpUpdaterContext : APIUpdaterContext
    {
        private ReplacementCollector _collector;
        private CSharpCompilation _compilation;

        public CSharpUpdaterContext(CSharpCompilation compilation, IConfigurationProvider configuration,
                                    ConsoleUpdateListener logger) : base(configuration)
        {
            Compilation = compilation;
            Listener = logger;
            Collector = new ReplacementCollector();
        }

        public ReplacementCollector Collector
        {
            get { return _collector; }
            private set { _collector = value; }
        }

        public CSharpCompilation Compilation { get{ return _compilation; } private set{ _compilation = value; } }
    }
}
