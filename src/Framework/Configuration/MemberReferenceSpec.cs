using System.Collections.Generic;
using System.Linq;

namespace APIUpdater.Framework.Configuration
{
    /// <summary>
    /// A field, property, event or method as a rule names it, or as a reference in the code
    /// resolved to.
    /// </summary>
    public class MemberReferenceSpec
    {
        public enum ReferenceSubcomponent
        {
            Name
        }

        public MemberReferenceSpec(TypeReferenceSpec declaringType, string memberName, TypeReferenceSpec returnType, bool isMethod, params string[] parameterTypes)
        {
            DeclaringType = declaringType;
            MemberName = memberName;
            ReturnType = returnType;
            IsMethod = isMethod;
            ParameterTypes = parameterTypes;
        }

        public TypeReferenceSpec DeclaringType { get; private set; }

        public string MemberName { get; private set; }

        public TypeReferenceSpec ReturnType { get; private set; }

        public bool IsMethod { get; private set; }

        /// <summary>
        /// Written as System.Int32, T, System.Int32[] or System.Int32&amp;; null when not given.
        /// </summary>
        public IList<string> ParameterTypes { get; private set; }

        public IList<string> GenericArguments { get; set; }

        public bool IsWildcard(ReferenceSubcomponent component)
        {
            return component == ReferenceSubcomponent.Name && MemberName == "*";
        }

        /// <summary>
        /// Whether the member the code resolved to is this one. The name (or '*'), the declaring
        /// type and whether it is a method must agree; a declaring type, return type or parameter
        /// list that this one does not give matches any.
        /// </summary>
        public bool Matches(MemberReferenceSpec other)
        {
            return other != null
                   && (IsWildcard(ReferenceSubcomponent.Name) || MemberName == other.MemberName)
                   && IsMethod == other.IsMethod
                   && (DeclaringType == null || DeclaringType.Matches(other.DeclaringType))
                   && (ReturnType == null || ReturnType.Matches(other.ReturnType))
                   && (ParameterTypes == null || other.ParameterTypes != null && ParameterTypes.SequenceEqual(other.ParameterTypes));
        }

        public override string ToString()
        {
            var parameters = IsMethod ? "(" + string.Join(",", ParameterTypes ?? new string[0]) + ")" : string.Empty;
            return $"{DeclaringType?.QualifiedName}::{MemberName}{parameters}";
        }
    }
}
