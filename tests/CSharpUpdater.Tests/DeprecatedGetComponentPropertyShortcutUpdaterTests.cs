/*
 * Checks that a property rule turns the obsolete rigidbody shortcut into
 * GetComponent<Rigidbody>(), both on the script's own component and on another one, while
 * gameObject is untouched.
 */
using Xunit;

namespace CSharpUpdater.Tests
{
    public class DeprecatedGetComponentPropertyShortcutUpdaterTests
    {
        [Fact]
        public void ReplacesThePropertyWithGetComponent()
        {
            const string rules = "property UnityEngine.Component::rigidbody Rigidbody";

            Assert.Equal("using UnityEngine;\nclass P : MonoBehaviour { void M(Component other) { var r = GetComponent<Rigidbody>(); var o = other.GetComponent<Rigidbody>(); var g = gameObject; } }",
                         Updater.Run(rules, "using UnityEngine;\nclass P : MonoBehaviour { void M(Component other) { var r = rigidbody; var o = other.rigidbody; var g = gameObject; } }", Updater.Engine).Script);
            // Without a using directive for the namespace, the type argument is written fully
            // qualified.
            Assert.Equal("class P : UnityEngine.MonoBehaviour { void M() { var r = GetComponent<UnityEngine.Rigidbody>(); } }",
                         Updater.Run(rules, "class P : UnityEngine.MonoBehaviour { void M() { var r = rigidbody; } }", Updater.Engine).Script);
        }
    }
}
