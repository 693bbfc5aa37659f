// Stand-in for the Unity engine, not Unity itself: the player loop, which the host drives a frame at a time.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();

        /// <summary>Start where it is due, then Update, for every MonoBehaviour in the scene.</summary>
        public static void RunFrame()
        {
            var behaviours = scene.SelectMany(go => go.components.OfType<MonoBehaviour>()).ToArray();
            foreach (var behaviour in behaviours.Where(b => b && !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            foreach (var behaviour in behaviours.Where(b => b))
                Call(behaviour, "Update");
        }

        /// <summary>A new player: the scene is emptied and the platform is this machine's again.</summary>
        public static void Reset()
        {
            foreach (var go in scene.Where(go => go.transform.parent == null).ToArray())
                Object.Destroy(go);
            Application.platform = Application.machinePlatform;
        }

        /// <summary>
        /// Calls a method found by name as Unity does: public or private, declared on the behaviour's
        /// class or a base class, taking the string value or nothing. False where there is none.
        /// </summary>
        internal static bool Call(MonoBehaviour behaviour, string methodName, string value = null)
        {
            for (var type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, new[] { typeof(string) })
                             ?? type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, System.Type.EmptyTypes);
                if (method != null)
                {
                    var args = method.GetParameters().Length == 1 ? new object[] { value } : null;
                    method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, args, null);
                    return true;
                }
            }
            return false;
        }
    }
}
