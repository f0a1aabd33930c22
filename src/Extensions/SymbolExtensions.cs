/*
 * Converts Roslyn symbols into the framework's TypeReferenceSpec and MemberReferenceSpec
 * descriptions so that configured rules can be matched against resolved code. A type becomes a
 * spec whose DeclaringType links up through each enclosing type, and its generic arguments are
 * stored as qualified-name strings. Members go through a visitor that builds one spec per member
 * kind. For method parameters, a second visitor writes namespace-qualified type names with array,
 * pointer and by-ref markers. Both visitors keep no state and are shared through static Instance
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using APIUpdater.Framework.Configuration;
using Microsoft.CodeAnalysis;

namespace CSharpUpdater.Extensions
{
    static class SymbolExtensions
    {
        /// <summary>
        /// Only the type's own declared members are searched, not inherited ones; SingleOrDefault
        /// returns null when nothing matches and throws when the predicate accepts more than one
        /// method, such as two overloads.
        /// </summary>
        public static IMethodSymbol FindMethod(this ITypeSymbol type, Func<IMethodSymbol, bool> predicate)
        {
            var typeMembers = type.GetMembers().Where(member => member.Kind == SymbolKind.Method);
            var methods = typeMembers.Cast<IMethodSymbol>();

            return methods.SingleOrDefault(predicate);
        }

        /// <summary>
        /// Climbs the BaseType chain from the type itself, comparing each level's spec with the
        /// candidate, and returns true at the first match. The loop ends when a type with no base
        /// yields null. Interfaces are never compared, since only BaseType is followed.
        /// </summary>
        public static bool IsSameOrSubTypeOf(this ITypeSymbol type, TypeReferenceSpec candidateBaseType)
        {
            while (type != null)
            {
                if (candidateBaseType.Matches(type.AsTypeReferenceSpec()))
                    return true;

                type = type.BaseType;
            }

            return false;
        }

        public static MemberReferenceSpec AsMemberReferenceSpec(this ISymbol self)
        {
            return self.Accept(MemberSymbolToMemberReferenceSpecVisitor.Instance);
        }

        /// <summary>
        /// Yields null for any symbol that is not a type, such as a method or namespace.
        /// </summary>
        public static TypeReferenceSpec AsTypeReferenceSpec(this ISymbol self)
        {
            var symbol = self as ITypeSymbol;
            return symbol?.AsTypeReferenceSpec();
        }

        /// <summary>
        /// Only one array level is stripped, so int[] and int produce the same spec.
        /// </summary>
        public static TypeReferenceSpec AsTypeReferenceSpec(this ITypeSymbol self)
        {
            if (self is IArrayTypeSymbol array)
            {
                self = array.ElementType;
            }

            var currentType = self;
            TypeReferenceSpec result = new TypeReferenceSpec(null, currentType.ContainingNamespace.NamespaceNameOrNull(), currentType.Name)
            {
                GenericArguments = GenericArgumentsFor(currentType)
            };

            var current = result;
            // Each iteration builds a spec for the next enclosing type and links the previous one
            // to it. For Outer.Inner the returned spec is Inner, whose DeclaringType is Outer.
            while(currentType.ContainingType != null && currentType.Kind != SymbolKind.Namespace)
            {
                var prev = current;
                currentType = currentType.ContainingType;
                current = new TypeReferenceSpec(null, currentType.ContainingNamespace.NamespaceNameOrNull(), currentType.Name)
                {
                    GenericArguments = GenericArgumentsFor(currentType)
                };
                prev.DeclaringType = current;
            }

            return result;
        }

        public static string NamespaceQualifiedName(this ITypeSymbol type)
        {
            return type.Accept(TypeSymbolToNamespaceQualifiedNameVisitor.Instance);
        }
        
        /// <summary>
        /// Returns null both for a null namespace and for the global namespace; otherwise returns
        /// the dotted display form, such as "System.IO".
        /// </summary>
        public static string NamespaceNameOrNull(this INamespaceSymbol ns)
        {
            return ns?.IsGlobalNamespace == false ? ns.ToDisplayString() : null;
        }

        /// <summary>
        /// Returns null for types that are not named types, such as type parameters, arrays and
        /// pointers, and returns an empty list for a non-generic named type.
        /// </summary>
        static IList<String> GenericArgumentsFor(ITypeSymbol type)
        {
            if (!(type is INamedTypeSymbol namedType))
                return null;

            return namedType.TypeArguments.Select(ta => ta.AsTypeReferenceSpec().QualifiedName).ToList();
        }
    }

    /// <summary>
    /// A named type is written as its namespace prefix plus its simple Name. A nested type
    /// therefore omits its containing type's name, and no generic arguments appear.
    /// </summary>
    class TypeSymbolToNamespaceQualifiedNameVisitor : SymbolVisitor<string>
    {
        public static readonly TypeSymbolToNamespaceQualifiedNameVisitor Instance = new TypeSymbolToNamespaceQualifiedNameVisitor();

        public override String VisitPointerType(IPointerTypeSymbol symbol)
        {
            return symbol.PointedAtType.Accept(this) + " *";
        }

        /// <summary>
        /// One "[]" is appended per rank, so a two-dimensional int[,] becomes "System.Int32[][]".
        /// </summary>
        public override String VisitArrayType(IArrayTypeSymbol symbol)
        {
            var arrayTypeQualifier = symbol.ElementType.Accept(this);
            for (var i = 0; i < symbol.Rank; i++)
                arrayTypeQualifier += "[]";

            return arrayTypeQualifier;
        }

        public override string VisitNamedType(INamedTypeSymbol symbol)
        {
            return symbol.ContainingNamespace.Accept(this) + symbol.Name;
        }

        /// <summary>
        /// Recursion stops at the global namespace, which contributes an empty string. Every other
        /// namespace adds "Name.", so System.IO yields "System.IO." ready for the type name to
        /// follow.
        /// </summary>
        public override string VisitNamespace(INamespaceSymbol symbol)
        {
            if (symbol.IsGlobalNamespace)
                return string.Empty;

            var name = symbol.Name + ".";
            return symbol.ContainingNamespace.Accept(this) + name;
        }

        public override string VisitTypeParameter(ITypeParameterSymbol symbol)
        {
            // No namespace to qualify here
            return symbol.Name;
        }
    }

    class MemberSymbolToMemberReferenceSpecVisitor : SymbolVisitor<MemberReferenceSpec>
    {
        public static readonly MemberSymbolToMemberReferenceSpecVisitor Instance = new MemberSymbolToMemberReferenceSpecVisitor();

        /// <summary>
        /// ConstructedFrom maps an instantiation such as M&lt;int&gt; back to M&lt;T&gt;, so
        /// parameter types are written with their type parameters. Any parameter with a ref kind
        /// (ref, out or in) gets a trailing "&amp;". A reduced extension, meaning one called in
        /// instance form, lacks its receiver in Parameters, so the receiver type is inserted first
        /// to match the static signature.
        /// </summary>
        public override MemberReferenceSpec VisitMethod(IMethodSymbol m)
        {
            m = m.ConstructedFrom;
            var parameterTypes = m.Parameters.Select(parameter => parameter.Type.NamespaceQualifiedName() + (parameter.RefKind == RefKind.None ? string.Empty : "&")).ToList();

            if (m.IsExtensionMethod && m.MethodKind == MethodKind.ReducedExtension)
            {
                parameterTypes.Insert(0, m.ReceiverType.NamespaceQualifiedName());
            }

            var result = new MemberReferenceSpec(m.ContainingType.AsTypeReferenceSpec(), m.Name, m.ReturnType.AsTypeReferenceSpec(), true, parameterTypes.ToArray());
            result.GenericArguments = m.TypeArguments.Select(tp => tp.Name).ToList();
            return result;
        }

        /// <summary>
        /// Fields, properties and events all build the same shape of spec and pass false where
        /// methods pass true. Any other symbol kind reaches SymbolVisitor's default visit and
        /// yields null.
        /// </summary>
        public override MemberReferenceSpec VisitField(IFieldSymbol symbol)
        {
            var declaringType = symbol.ContainingType.AsTypeReferenceSpec();
            return new MemberReferenceSpec(declaringType, symbol.Name, symbol.Type.AsTypeReferenceSpec(), false);
        }

        public override MemberReferenceSpec VisitProperty(IPropertySymbol symbol)
        {
            var declaringType = symbol.ContainingType.AsTypeReferenceSpec();
            return new MemberReferenceSpec(declaringType, symbol.Name, symbol.Type.AsTypeReferenceSpec(), false);
        }

        public override MemberReferenceSpec VisitEvent(IEventSymbol symbol)
        {
            var declaringType = symbol.ContainingType.AsTypeReferenceSpec();
            return new MemberReferenceSpec(declaringType, symbol.Name, symbol.Type.AsTypeReferenceSpec(), false);
        }
    }
}
