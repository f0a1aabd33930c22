/*
 * Checks remove rules: a call to a removed method disappears, but its receiver and arguments are
 * kept as variable declarations so that their side effects still run.
 */
using Xunit;

namespace CSharpUpdater.Tests
{
    public class MemberReferenceRemoverTests
    {
        static readonly string Api = Updater.Api("namespace Lib { public class Api { [System.Obsolete(\"(UnityUpgradable)\", true)] public void Flush() { } [System.Obsolete(\"(UnityUpgradable)\", true)] public void Log(string s) { } [System.Obsolete(\"(UnityUpgradable)\", true)] public void Old() { } public static Api Create() { return null; } } }");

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

            // A plain receiver leaves only ';' and a call receiver becomes a variable. An embedded
            // statement gets braces so several declarations fit, and 'a?.Flush()' becomes ';'.
            Assert.Contains("\n;\nvar Flush_4_0 = Api.Create();\nif (b) {var Log_5_13 = Text();}\nvar Log_6_0 = Api.Create(); var Log_6_17 = Text();\n;\n", script);
            Assert.DoesNotContain("error CS", Updater.Run("", script, Api).Output);
        }

        [Fact]
        public void ReachesCallsInAReceiverOrLambdaAndRunsAnotherPassWhenAnyRuleAsks()
        {
            var script = Updater.Run("remove Lib.Api::Flush() !\nremove Lib.Api::Log(System.String)\nmember Lib.Api::Old() Lib.Api::Flush()",
                                     "using Lib;\nclass A { Api Wrap(System.Action f) { return null; }\nvoid M(Api a) {\na.Flush(); a.Log(\"\"); a.Old();\nWrap(() => { a.Flush(); }).GetHashCode();\nSystem.Action<string> f = s => a.Log(s);\n} }", Api).Script;

            // The call Old became is removed as well, in the pass that the '!' on the Flush rule
            // requests. The Flush call inside the lambda passed to Wrap is reached too.
            Assert.Contains("\n; var Log_3_17 = \"\"; ;\nWrap(() => { ; }).GetHashCode();\n", script);
        }
    }
}
