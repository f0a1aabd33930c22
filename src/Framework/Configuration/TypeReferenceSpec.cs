using System.Collections.Generic;

namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// A type as a rule names it, or as a reference in the code resolved to.
    /// </summary>
    public class TypeReferenceSpec
    {
        private readonly string _assembly;

        public TypeReferenceSpec(string assembly, string @namespace, string name)
        {
            _assembly = assembly;
            Namespace = @namespace;
            Name = name;
        }

        /// <summary>
        /// Null for the global namespace.
        /// </summary>
        public string Namespace { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The type a nested type is declared in; null for a top-level type.
        /// </summary>
        public TypeReferenceSpec DeclaringType { get; set; }

        public IList<string> GenericArguments { get; set; }

        /// <summary>
        /// The declaring types and the name, nested ones joined by '/': Outer/Inner.
        /// </summary>
        public string TypeQualifiedName
        {
            get { return DeclaringType == null ? Name : DeclaringType.TypeQualifiedName + "/" + Name; }
        }

        public string QualifiedName
        {
            get { return Namespace == null ? TypeQualifiedName : Namespace + "." + TypeQualifiedName; }
        }

        public string FullyQualifiedName
        {
            get { return _assembly == null ? QualifiedName : QualifiedName + ", " + _assembly; }
        }

        /// <summary>
        /// Whether the type the code resolved to is this one; a '*' name matches any name.
        /// </summary>
        public bool Matches(TypeReferenceSpec other)
        {
            if (other == null)
                return false;
            if (Name != "*" && Name != other.Name)
                return false;
            if (Namespace != other.Namespace)
                return false;
            return DeclaringType == null ? other.DeclaringType == null : DeclaringType.Matches(other.DeclaringType);
        }
    }
}
