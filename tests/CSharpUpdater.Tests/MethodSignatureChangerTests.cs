/*
 * Checks signature rules, which drop the argument at the given zero-based index from calls to one
 * overload. Arguments with side effects are kept, and delegates are left alone with a message.
 */
using Xunit;

namespace CSharpUpdater.Tests
{
    public class MethodSignatureChangerTests
    {
        static readonly string Api = Updater.Api("namespace Lib { public class Api { [System.Obsolete(\"(UnityUpgradable)\", true)] public void Draw(int x, int y) { } public void Draw(int x) { } [System.Obsolete(\"(UnityUpgradable)\", true)] public void Draw(int x, int y, int z) { } [System.Obsolete(\"(UnityUpgradable)\", true)] public void Paint(int x, int y) { } public void Paint(int y) { } } }");

        const string Rules = "signature Lib.Api::Draw(System.Int32,System.Int32) 1\nsignature Lib.Api::Paint(System.Int32,System.Int32) 0";

        static (int ExitCode, string Script, string Output) Update(string members)
        {
            return Updater.Run(Rules, "using Lib;\nclass A { int Next() { return 0; }\n" + members + "\n}", Api);
        }

        [Fact]
        public void RemovesTheArgument()
        {
            Assert.Contains("void M(Api a) { a.Draw(1); }", Update("void M(Api a) { a.Draw(1, 2); }").Script);
        }

        [Fact]
        public void RunsAnotherPassWhenAnyMatchedRuleAsks()
        {
            // The three-argument Draw loses index 2, and in the extra pass the two-argument Draw
            // loses index 1. Literal arguments are simply dropped.
            var result = Updater.Run("signature Lib.Api::Draw(System.Int32,System.Int32,System.Int32) 2 !\n" + Rules, "class A { void M(Lib.Api a) { a.Draw(1, 2, 3); a.Paint(4, 5); } }", Api);

            Assert.Equal("class A { void M(Lib.Api a) { a.Draw(1); a.Paint(5); } }", result.Script);
        }

        [Fact]
        public void KeepsSideEffectsAndLeavesMethodGroups()
        {
            var result = Update("void M(Api a, bool b) {\na.Draw(1, Next());\nif (b) a.Draw(1, Next());\na.Paint(Next(), 2);\nSystem.Action<int, int> d = a.Draw;\n}\nvoid Q(Api a) => a.Draw(1, Next());");

            Assert.Contains("\nvar Draw_4_11 = Next(); a.Draw(1);\nif (b) { var Draw_5_18 = Next(); a.Draw(1); }\nvar Paint_6_9 = Next(); a.Paint(2);\nSystem.Action<int, int> d = a.Draw;\n}\nvoid Q(Api a) => a.Draw(1/*APIUpdater: , Next()*/);", result.Script);
            Assert.Contains("delegates to method 'Lib.Api.Draw(int, int)' cannot be automatically updated (signature change)", result.Output);
        }
    }
}
