/*
 * Runs the type rule against compiled libraries in which the old types carry an Obsolete attribute
 * with the (UnityUpgradable) marker, and checks the rewritten script.
 */
using Xunit;

namespace CSharpUpdater.Tests
{
    public class TypeReferenceReplacerTests
    {
        [Fact]
        public void ReplacesQualifiedAndUnqualifiedReferences()
        {
            var api = Updater.Api("namespace Lib { [System.Obsolete(\"Use NewType (UnityUpgradable)\")] public class OldType { } public class NewType { } }");
            const string rules = "type Lib.OldType Lib.NewType";

            // Each reference keeps its form: names written bare under using Lib stay bare, and
            // qualified names stay qualified.
            Assert.Equal("using Lib; class A { NewType a = new NewType(); NewType b; }",
                         Updater.Run(rules, "using Lib; class A { OldType a = new OldType(); Lib.OldType b; }", api).Script);
            Assert.Equal("class B { Lib.NewType b = new Lib.NewType(); }",
                         Updater.Run(rules, "class B { Lib.OldType b = new Lib.OldType(); }", api).Script);
        }

        [Fact]
        public void RunsAnotherPassWhenAnyMatchedRuleAsks()
        {
            var api = Updater.Api("namespace Lib { [System.Obsolete(\"(UnityUpgradable)\")] public class First { } public class Second { } [System.Obsolete(\"(UnityUpgradable)\")] public class OldType { } public class NewType { } }");

            // First becomes OldType in the first pass, and the ! asks for a second pass that takes
            // it on to NewType; Second goes to NewType directly.
            Assert.Equal("class A { Lib.NewType a; Lib.NewType b; }",
                         Updater.Run("type Lib.First Lib.OldType !\ntype Lib.OldType Lib.NewType\ntype Lib.Second Lib.NewType", "class A { Lib.First a; Lib.Second b; }", api).Script);
        }
    }
}
