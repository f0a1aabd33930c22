/*
 * Runs the string-based AddComponent rule through the whole program. A string literal naming a
 * known type turns the call generic. A non-literal argument sends the call to a runtime helper,
 * which gets the call site's file and position.
 */
using Xunit;

namespace CSharpUpdater.Tests
{
    public class StringBasedAddComponentReplacerTests
    {
        [Fact]
        public void MakesKnownNamesGenericAndRoutesOthersThroughTheHelper()
        {
            var result = Updater.Run("stringbased UnityEngine.GameObject::AddComponent(System.String)",
                                     "using UnityEngine;\nclass P : MonoBehaviour {\n    void M(GameObject go, string name) { gameObject.AddComponent(\"Rigidbody\"); go.AddComponent(name); }\n}",
                                     Updater.Engine);

            // The helper receives the receiver, a string ending in the script name and its
            // position, and then the original argument.
            Assert.Contains("gameObject.AddComponent<Rigidbody>(); UnityEngineInternal.APIUpdaterRuntimeServices.AddComponent(go, \"", result.Script);
            Assert.Contains("Script.cs (3,80)\", name);", result.Script);
        }

        [Fact]
        public void FindsAQualifiedNameDeclaredInTheScripts()
        {
            var result = Updater.Run("stringbased UnityEngine.GameObject::AddComponent(System.String)",
                                     "using UnityEngine;\nnamespace Game { class Health : MonoBehaviour { } }\nclass P : MonoBehaviour { void M() { gameObject.AddComponent(\"Game.Health\"); } }",
                                     Updater.Engine);

            // Health is declared in the scripts themselves under namespace Game, and the literal's
            // qualified name still resolves to it.
            Assert.Contains("gameObject.AddComponent<Game.Health>();", result.Script);
        }

        [Fact]
        public void RunsAnotherPassWhenAnyMatchedRuleAsks()
        {
            // Each old method is marked obsolete with the (UnityUpgradable) marker, and each
            // string overload has a generic counterpart.
            var api = Updater.Api("namespace Lib { public class Thing { } public class Api { [System.Obsolete(\"(UnityUpgradable)\", true)] public void Add(string n) { } public void Add<T>() { } [System.Obsolete(\"(UnityUpgradable)\", true)] public void Put(string n) { } public void Put<T>() { } [System.Obsolete(\"(UnityUpgradable)\", true)] public void Old() { } [System.Obsolete(\"(UnityUpgradable)\", true)] public void Mid() { } public void New() { } } }");
            // The ! on the Add rule, which matches, asks for another pass, so the member rules
            // take Old to Mid in one pass and Mid to New in the next.
            var result = Updater.Run("stringbased Lib.Api::Add(System.String) !\nstringbased Lib.Api::Put(System.String)\nmember Lib.Api::Old() Lib.Api::Mid()\nmember Lib.Api::Mid() Lib.Api::New()",
                                     "class A { void M(Lib.Api a) { a.Add(\"Lib.Thing\"); a.Put(\"Lib.Thing\"); a.Old(); } }", api);

            Assert.Equal("class A { void M(Lib.Api a) { a.Add<Lib.Thing>(); a.Put<Lib.Thing>(); a.New(); } }", result.Script);
        }
    }
}
