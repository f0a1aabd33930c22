/*
 * Checks the namespace rule by running the whole program on a script against a compiled library in
 * which Foo lives in NewNs, then comparing the rewritten script text. Each test writes a rules
 * file and a script through Updater.Run and reads the file back.
 */
using Xunit;

namespace CSharpUpdater.Tests
{
    public class NamespaceChangerTests
    {
        /// <summary>
        /// Built once for the class: a library holding NewNs.Foo with a static field, and Other.Bar
        /// for the rule in the last test.
        /// </summary>
        static readonly string Api = Updater.Api("namespace NewNs { public class Foo { public static int Count; } } namespace Other { public class Bar { } }");

        const string Rules = "namespace OldNs.Foo NewNs";

        [Fact]
        public void MovesEveryReferenceAndDropsTheUsingLeftUnused()
        {
            var result = Updater.Run(Rules, "using OldNs;\nusing System;\nclass A {\n    Foo f;\n    void M() { var c = Foo.Count; OldNs.Foo g = null; }\n}", Api);

            // The using OldNs left unused is dropped but its newline stays, so the result starts
            // with "\n"; bare, member-access and qualified references all become NewNs.Foo.
            Assert.Equal("\nusing System;\nclass A {\n    NewNs.Foo f;\n    void M() { var c = NewNs.Foo.Count; NewNs.Foo g = null; }\n}", result.Script);
        }

        [Fact]
        public void SkipsANameBoundToAnotherTypeAndKeepsAliasNames()
        {
            const string clashing = "using OldNs;\nclass Foo { }\nclass A { Foo f; }";
            var clash = Updater.Run(Rules, clashing, Api);
            // A class Foo declared in the script binds the name, so nothing changes and a skip
            // message naming both types is printed.
            Assert.Equal(clashing, clash.Script);
            Assert.Contains("Skipping update because type 'Foo' (configured to be moved to 'NewNs.Foo') clashes with 'Foo'", clash.Output);

            // An alias keeps its name F, and only its target is rewritten.
            Assert.Equal("using F = NewNs.Foo;\nclass A { F f; }", Updater.Run(Rules, "using F = OldNs.Foo;\nclass A { F f; }", Api).Script);
        }

        [Fact]
        public void RunsAnotherPassWhenAnyMatchedRuleAsks()
        {
            // The trailing ! on the first rule asks for another pass, so OldNs.Foo becomes
            // MidNs.Foo in the first pass and NewNs.Foo in the second, while OldNs.Bar moves in
            // one step.
            var result = Updater.Run("namespace OldNs.Foo MidNs !\nnamespace MidNs.Foo NewNs\nnamespace OldNs.Bar Other", "class A { OldNs.Foo f; OldNs.Bar b; }", Api);

            Assert.Equal("class A { NewNs.Foo f; Other.Bar b; }", result.Script);
        }
    }
}
