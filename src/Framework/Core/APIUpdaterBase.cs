using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Configuration;

namespace APIUpdater.Framework.Core
{
    /// <summary>
    /// Base of every updater: holds the configuration and runs one pass over a set of sources.
    /// </summary>
    public abstract class APIUpdaterBase
    {
        protected APIUpdaterBase(IConfigurationProvider configuration)
        {
            Configuration = configuration;
        }

        public IConfigurationProvider Configuration { get; private set; }

        /// <summary>
        /// Set by a pass whose updates ask for another pass over the updated sources.
        /// </summary>
        public bool RequiresMorePasses { get; protected set; }

        /// <summary>
        /// Runs one pass and returns the sources it updated, their Contents holding the new text.
        /// </summary>
        public IList<SourceFile> Run(SourceFile[] inputs, UpdaterParameters parameters)
        {
            RequiresMorePasses = false;
            return RunUpdater(inputs, parameters).ToList();
        }

        protected abstract IEnumerable<SourceFile> RunUpdater(SourceFile[] inputs, UpdaterParameters parameters);
    }
}
