/*
 * Checks member rules end to end: renames within a type, moves to another type, field renames, and
 * method-to-property and instance-to-extension rewrites. It also covers clashing initializer
 * entries and chained rules across passes.
 */
using Xunit;

namespace CSharpUpdater.Tests
{
    public class MemberReferenceReplacerTests
    {
        static readonly string Api = Updater.Api(@"using System;
namespace Lib {
    public class Api {
        [Obsolete(""(UnityUpgradable)"", true)] public void OldName(int x) { }
        public void NewName(int x) { }
        [Obsolete(""(UnityUpgradable)"", true)] public void Oldest(int x) { }
        [Obsolete(""(UnityUpgradable)"", true)] public static int Count() { return 0; }
        [Obsolete(""(UnityUpgradable)"", true)] public static void StaticOld() { }
        [Obsolete(""(UnityUpgradable)"", true)] public int GetSize() { return 0; }
        public int Size { get { return 0; } }
        [Obsolete(""(UnityUpgradable)"", true)] public void Old(int x) { }
    }
    public static class Helpers { public static void StaticNew() { } public static int Total { get { return 0; } } }
    public class Opts { [Obsolete(""(UnityUpgradable)"", true)] public int Speed; public int Velocity; }
}
namespace Ext { public static class ApiExtensions { public static void Renamed(this Lib.Api a, int x) { } } }");

        /// <summary>
        /// Each line is 'member &lt;source&gt; &lt;target&gt;', with parameter types given by full
        /// name. A target without parentheses, such as Size or Velocity, is a property or field.
        /// </summary>
        const string Rules = @"member Lib.Api::OldName(System.Int32) Lib.Api::NewName(System.Int32)
member Lib.Api::StaticOld() Lib.Helpers::StaticNew()
member Lib.Api::GetSize() Lib.Api::Size
member Lib.Api::Old(System.Int32) Ext.ApiExtensions::Renamed(Lib.Api,System.Int32)
member Lib.Opts::Speed Lib.Opts::Velocity";

        [Fact]
        public void RenamesMembersAndMovesThemToAnotherType()
        {
            var result = Updater.Run(Rules, "using Lib;\nclass A { void M(Api a, Opts o) { a.OldName(1); Api.StaticOld(); o.Speed = 3; } }", Api);

            // 'Api.StaticOld()' also takes the target type's name, becoming 'Helpers.StaticNew()'.
            Assert.Equal("using Lib;\nclass A { void M(Api a, Opts o) { a.NewName(1); Helpers.StaticNew(); o.Velocity = 3; } }", result.Script);
        }

        [Fact]
        public void ImportsExtensionsDropsCallParenthesesAndCommentsOutClashingInitializers()
        {
            var result = Updater.Run(Rules, "using Lib;\nclass A { void M(Api a) { var s = a.GetSize(); a.Old(2); var p = new Opts { Speed = 1, Velocity = 2 }; } }", Api);

            // GetSize() loses its parentheses and the extension's namespace is imported right
            // after the last using. The Speed entry is commented out with its comma, because
            // Velocity is already set.
            Assert.Equal("using Lib;using Ext;\nclass A { void M(Api a) { var s = a.Size; a.Renamed(2); var p = new Opts {/* Speed = 1,*/ Velocity = 2 }; } }", result.Script);
            // Running the result again with no rules shows that it now compiles.
            Assert.DoesNotContain("error CS", Updater.Run("", result.Script, Api).Output);
        }

        [Fact]
        public void ReplacesACallInAnArgumentAndRunsAnotherPassWhenAnyRuleAsks()
        {
            // Oldest becomes OldName and then, in the extra pass that the '!' asks for, NewName.
            // Count() inside P's argument becomes the property Helpers.Total.
            var result = Updater.Run(Rules + "\nmember Lib.Api::Oldest(System.Int32) Lib.Api::OldName(System.Int32) !\nmember Lib.Api::Count() Lib.Helpers::Total", "using Lib;\nclass A { void P(int i) { } void M(Api a) { a.Oldest(1); a.OldName(2); P(Api.Count()); } }", Api);

            Assert.Equal("using Lib;\nclass A { void P(int i) { } void M(Api a) { a.NewName(1); a.NewName(2); P(Helpers.Total); } }", result.Script);
        }
    }
}
