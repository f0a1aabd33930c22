using Xunit;

namespace CSharpUpdater.Tests
{
    public class MemberReferenceRemoverTests
    {
        static readonly string Api = Updater.Api("namespace Lib { public class Api { [System.Obsolete(\"(UnityUpgradable)\", true)] public void Flush() { } [System.Obsolete(\"(UnityUpgradable)\", true)] public void Log(string s) { } public static Api Create() { return null; } } }");

        const string Rules = "remove Lib.Api::Flush()\nremove Lib.Api::Log(System.String)";

        static string Update(string statements)
        {
            return Updater.Run(Rules, "using Lib;\nclass A { string Text() { return \"\"; }\nvoid M(Api a, bool b) {\n" + statements + "\n} }", Api).Script;
        }

        [Fact]
        public void RemovesTheCallAndKeepsItsArgument()
        {
            Assert.Contains("\nvar Log_3_6 = Text();\n", Update("a.Log(Text());"));
        }

        [Fact]
        public void KeepsWhatATargetOrEmbeddedStatementDoes()
        {
            var script = Update("a.Flush();\nApi.Create().Flush();\nif (b) a.Log(Text());\nApi.Create().Log(Text());\na?.Flush();");

            Assert.Contains("\n;\nvar Flush_4_0 = Api.Create();\nif (b) {var Log_5_13 = Text();}\nvar Log_6_0 = Api.Create(); var Log_6_17 = Text();\n;\n", script);
            Assert.DoesNotContain("error CS", Updater.Run("", script, Api).Output);
        }
    }
}
