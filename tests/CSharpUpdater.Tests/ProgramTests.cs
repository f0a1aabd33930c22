/*
 * Runs the program end to end against the engine assembly, with a rules file holding a comment
 * line, a property rule and a string-based AddComponent rule, and checks its exit code, the
 * rewritten script and what it printed.
 */
using Xunit;

namespace CSharpUpdater.Tests
{
    public class ProgramTests
    {
        const string Rules = "# the engine's changes\nproperty UnityEngine.Component::rigidbody Rigidbody\nstringbased UnityEngine.GameObject::AddComponent(System.String)\n";

        const string Script = "using UnityEngine;\nclass P : MonoBehaviour {\n    void Start() { var body = rigidbody; gameObject.AddComponent(\"Rigidbody\"); }\n}";

        [Fact]
        public void RewritesTheScriptAndPrintsItsPath()
        {
            var result = Updater.Run(Rules, Script, Updater.Engine);

            Assert.Equal(0, result.ExitCode);
            // The property access becomes GetComponent<Rigidbody>() and the string argument
            // becomes a type argument.
            Assert.Equal("using UnityEngine;\nclass P : MonoBehaviour {\n    void Start() { var body = GetComponent<Rigidbody>(); gameObject.AddComponent<Rigidbody>(); }\n}", result.Script);
            Assert.Contains("Script.cs", result.Output);
        }

        [Fact]
        public void ReportsARuleItCannotReadAndTouchesNoScript()
        {
            var result = Updater.Run(Rules + "type UnityEngine.Rigidbody\n", Script, Updater.Engine);

            // With one unreadable rule the run exits with 1, leaves the script unchanged and
            // reports the file, the line number and the rule.
            Assert.Equal(1, result.ExitCode);
            Assert.Equal(Script, result.Script);
            Assert.Contains("rules.txt(4): type UnityEngine.Rigidbody", result.Output);
        }
    }
}
