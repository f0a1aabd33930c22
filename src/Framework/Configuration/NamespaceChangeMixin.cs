using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Util;

namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// Finds the namespace move, if any, of a type name as it is written in the code.
    /// </summary>
    public class NamespaceChangeMixin
    {
        public NamespaceChangeMixin(string typeName, IList<MoveToNamespaceConfig> moves)
        {
            Config = moves.FirstOrDefault(move => Denotes(typeName, move.Source.QualifiedName.ILToSourceCodeName()));
            if (Config != null)
                Replacement = Config.Target + "." + Config.Source.TypeQualifiedName.ILToSourceCodeName();
        }

        /// <summary>
        /// The move whose source the name denotes, or null.
        /// </summary>
        public MoveToNamespaceConfig Config { get; private set; }

        /// <summary>
        /// The type's name in its new namespace.
        /// </summary>
        public string Replacement { get; private set; }

        /// <summary>
        /// A name denotes a type when it is its qualified name or the end of it after a dot, as a
        /// name written under a using of the type's namespace is.
        /// </summary>
        private static bool Denotes(string typeName, string qualifiedName)
        {
            return qualifiedName == typeName || qualifiedName.EndsWith("." + typeName);
        }
    }
}
