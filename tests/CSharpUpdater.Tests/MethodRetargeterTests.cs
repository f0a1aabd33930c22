/*
 * Checks retarget rules: the receiver and an argument swap places as the method is renamed, and
 * chained rules complete over extra passes. A method group is left unchanged, with a message.
 */
using Xunit;

namespace CSharpUpdater.Tests
{
    public class MethodRetargeterTests
    {
        static readonly string Api = Updater.Api("namespace Lib { public class Thing { public void Attach(Holder h) { } [System.Obsolete(\"(UnityUpgradable)\", true)] public void Join(Holder h) { } } public class Holder { [System.Obsolete(\"(UnityUpgradable)\", true)] public void Add(Thing t) { } [System.Obsolete(\"(UnityUpgradable)\", true)] public void Put(Thing t) { } } }");

        /// <summary>
        /// The trailing 0 picks the first argument as the one swapped with the receiver.
        /// </summary>
        const string Rules = "retarget Lib.Holder::Add(Lib.Thing) Lib.Thing::Attach(Lib.Holder) 0";

        [Fact]
        public void SwapsTheReceiverAndTheArgument()
        {
            var result = Updater.Run(Rules, "using Lib;\nclass A { Thing Make() { return null; } void M(Holder h, Thing t) { h.Add(t); h.Add(Make()); } }", Api);

            // Any argument expression, including the call Make(), can become the new receiver.
            Assert.Equal("using Lib;\nclass A { Thing Make() { return null; } void M(Holder h, Thing t) { t.Attach(h); Make().Attach(h); } }", result.Script);
        }

        [Fact]
        public void RunsAnotherPassWhenAnyMatchedRuleAsks()
        {
            // Put is retargeted to Join and then, in the pass the '!' requests, Join is renamed to
            // Attach; Add goes straight to Attach.
            var result = Updater.Run("retarget Lib.Holder::Put(Lib.Thing) Lib.Thing::Join(Lib.Holder) 0 !\nmember Lib.Thing::Join(Lib.Holder) Lib.Thing::Attach(Lib.Holder)\n" + Rules,
                                     "using Lib;\nclass A { void M(Holder h, Thing t) { h.Put(t); h.Add(t); } }", Api);

            Assert.Equal("using Lib;\nclass A { void M(Holder h, Thing t) { t.Attach(h); t.Attach(h); } }", result.Script);
        }

        [Fact]
        public void LeavesAMethodGroupAndSaysSo()
        {
            const string script = "using Lib;\nclass A { void M(Holder h) { System.Action<Thing> f = h.Add; } }";
            var result = Updater.Run(Rules, script, Api);

            // A method group has no call whose arguments could be swapped, so the script is
            // unchanged and the failure is reported.
            Assert.Equal(script, result.Script);
            Assert.Contains("invalid expression in method retargeting: 'h.Add'", result.Output);
        }
    }
}
