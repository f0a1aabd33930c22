/*
 * Checks how a parsed type or member spec matches a resolved one: ParseType turns text into a
 * TypeReferenceSpec, and Matches compares namespace, name, nesting, parameters and the * wildcard.
 */
using APIUpdater.Framework.Configuration;
using Xunit;

namespace CSharpUpdater.Tests
{
    public class SpecMatchingTests
    {
        [Fact]
        public void TypeMatchesByNamespaceNameAndDeclaringType()
        {
            // The nested type records its outer type in DeclaringType, which the spec text writes
            // with a slash.
            var inner = new TypeReferenceSpec(null, "Ns", "Inner") { DeclaringType = new TypeReferenceSpec(null, "Ns", "Outer") };

            Assert.True("Ns.Outer/Inner".ParseType().Matches(inner));
            // Nesting has to agree both ways: a flat spec misses the nested type, and the nested
            // spec misses a flat type.
            Assert.False("Ns.Inner".ParseType().Matches(inner));
            Assert.False("Ns.Outer/Inner".ParseType().Matches(new TypeReferenceSpec(null, "Ns", "Inner")));
            Assert.True("Ns.*".ParseType().Matches(new TypeReferenceSpec(null, "Ns", "Any")));
            Assert.False("Ns.*".ParseType().Matches(new TypeReferenceSpec(null, "Other", "Any")));
            // A null resolved type does not match even the wildcard spec.
            Assert.False("Ns.*".ParseType().Matches(null));
        }

        [Fact]
        public void MemberMatchesAnyParameterListOnlyWhenNoneIsGiven()
        {
            var api = "Lib.Api".ParseType();
            // Two overloads of M on the same type, one taking an Int32 and one taking a String.
            var resolved = new MemberReferenceSpec(api, "M", "System.Void".ParseType(), true, "System.Int32");
            var overload = new MemberReferenceSpec(api, "M", "System.Void".ParseType(), true, "System.String");

            // A spec that gives a parameter list matches only the overload with those parameters,
            // while a null list matches either overload.
            Assert.True(new MemberReferenceSpec(api, "M", null, true, "System.Int32").Matches(resolved));
            Assert.False(new MemberReferenceSpec(api, "M", null, true, "System.Int32").Matches(overload));
            Assert.True(new MemberReferenceSpec(api, "M", null, true, null).Matches(overload));
            // The wildcard name matches here only when the fourth argument is true; the same spec
            // with false does not match.
            Assert.True(new MemberReferenceSpec(api, "*", null, true, null).Matches(resolved));
            Assert.False(new MemberReferenceSpec(api, "*", null, false, null).Matches(resolved));
            // The declaring type must match as well, and a null resolved member does not match.
            Assert.False(new MemberReferenceSpec("Lib.Other".ParseType(), "M", null, true, null).Matches(resolved));
            Assert.False(new MemberReferenceSpec(api, "M", null, true, null).Matches(null));
        }
    }
}
