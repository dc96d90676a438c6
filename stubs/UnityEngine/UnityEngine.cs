// Stand-in for the Unity engine, which hosts this library and is not rebuilt here: only the
// members the project calls, doing the engine's part for them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Calls OnDestroy on each component of the object, as the engine does. The engine does
        /// this at the end of the frame; this stand-in has no frames, so it does it at once.
        /// </summary>
        public static void Destroy(GameObject gameObject)
        {
            foreach (var component in gameObject.components)
            {
                var onDestroy = component.GetType().GetMethod("OnDestroy",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (onDestroy != null)
                    onDestroy.Invoke(component, null);
            }

            gameObject.components.Clear();
        }
    }

    public class Component : Object {}

    public class MonoBehaviour : Component {}

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public T GetComponent<T>() where T : Component
        {
            foreach (var component in components)
            {
                if (component is T found)
                    return found;
            }

            return null;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            components.Add(component);
            return component;
        }
    }

    public static class Debug
    {
        public static void LogWarning(object message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
