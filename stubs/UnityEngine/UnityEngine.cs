// A plain stand-in for the game engine's API (the engine is a host program, not rebuilt here): it
// declares only what the example and the tests compile scripts against, with trivial bodies.
using System;

namespace UnityEngine
{
    public class Object
    {
    }

    public class Component : Object
    {
        public GameObject gameObject
        {
            get { return null; }
        }

        [Obsolete("Property rigidbody has been deprecated. Use GetComponent<Rigidbody>() instead. (UnityUpgradable)", true)]
        public Rigidbody rigidbody
        {
            get { return null; }
        }

        public T GetComponent<T>()
        {
            return default(T);
        }
    }

    public class GameObject : Object
    {
        [Obsolete("GameObject.AddComponent with string argument has been deprecated. Use GameObject.AddComponent<T>() instead. (UnityUpgradable)", true)]
        public Component AddComponent(string className)
        {
            return null;
        }

        public T AddComponent<T>() where T : Component
        {
            return null;
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Rigidbody : Component
    {
    }
}

namespace UnityEngineInternal
{
    public static class APIUpdaterRuntimeServices
    {
        public static UnityEngine.Component AddComponent(UnityEngine.GameObject go, string callSite, string name)
        {
            return null;
        }
    }
}
