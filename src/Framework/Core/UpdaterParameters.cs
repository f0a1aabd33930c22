using System.Collections.Generic;

namespace APIUpdater.Framework.Core
{
    public class UpdaterParameters
    {
        /// <summary>
        /// Paths of the assemblies the sources are compiled against.
        /// </summary>
        public IList<string> References { get; } = new List<string>();

        /// <summary>
        /// Preprocessor symbols defined while parsing the sources.
        /// </summary>
        public IList<string> Defines { get; } = new List<string>();

        /// <summary>
        /// Compiler options by name, each with its value ("", "+", "-" or the text after ':').
        /// </summary>
        public IDictionary<string, string> Features { get; } = new Dictionary<string, string>();
    }
}
