/*
 * Checks how rules and options decide what changes. A script that still compiles is left alone
 * unless forced, and preprocessor symbols select which code is compiled and updated. The unsafe
 * feature toggles unsafe code, and a rule marked '!' triggers a further pass.
 */
using Xunit;

namespace CSharpUpdater.Tests
{
    public class CSharpUpdaterTests
    {
        [Fact]
        public void UpdatesScriptsThatDoNotCompileOrAsOptionsSay()
        {
            var api = Updater.Api("namespace Lib { public class Api { [System.Obsolete(\"(UnityUpgradable)\", true)] public void Old() { } [System.Obsolete(\"(UnityUpgradable)\", true)] public void Mid() { } public void New() { } public void Plain() { } } }");

            const string plain = "class A { void M(Lib.Api a) { a.Plain(); } }";
            Assert.Equal(plain, Updater.Run("member Lib.Api::Plain() Lib.Api::New()", plain, api).Script);
            Assert.Contains("a.New();", Updater.Run("member Lib.Api::Plain() Lib.Api::New()", plain, api, "-force").Script);

            const string conditional = "class A { void M(Lib.Api a) {\n#if NEW_API\na.Old();\n#endif\n} }";
            // The call in an inactive #if block stays as written. Defining NEW_API, even among
            // other symbols, makes that code compiled and updated.
            Assert.Contains("\na.Old();", Updater.Run("member Lib.Api::Old() Lib.Api::New()", conditional, api).Script);
            Assert.Contains("\na.New();", Updater.Run("member Lib.Api::Old() Lib.Api::New()", conditional, api, "-define:OTHER;NEW_API").Script);

            const string @unsafe = "class U { void M() { unsafe { } } }";
            // '-unsafe' and '-unsafe+' allow unsafe code, while '-unsafe-' or no option keeps
            // error CS0227.
            Assert.Contains("error CS0227", Updater.Run("", @unsafe).Output);
            Assert.DoesNotContain("error CS", Updater.Run("", @unsafe, "-unsafe").Output);
            Assert.DoesNotContain("error CS", Updater.Run("", @unsafe, "-unsafe+").Output);
            Assert.Contains("error CS0227", Updater.Run("", @unsafe, "-unsafe-").Output);

            // Old becomes Mid in one pass; the '!' requests another, where Mid becomes New.
            var passes = Updater.Run("member Lib.Api::Old() Lib.Api::Mid() !\nmember Lib.Api::Mid() Lib.Api::New()", "class A { void M(Lib.Api a) { a.Old(); } }", api);
            Assert.Equal("class A { void M(Lib.Api a) { a.New(); } }", passes.Script);
            Assert.DoesNotContain("error CS", passes.Output);
        }
    }
}
