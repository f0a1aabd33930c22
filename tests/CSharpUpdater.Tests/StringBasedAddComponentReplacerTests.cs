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

            Assert.Contains("gameObject.AddComponent<Rigidbody>(); UnityEngineInternal.APIUpdaterRuntimeServices.AddComponent(go, \"", result.Script);
            Assert.Contains("Script.cs (3,80)\", name);", result.Script);
        }
    }
}
