// Stand-in for Unity's Resources: FindObjectsOfTypeAll over every live object; Load finds nothing, as no
// Resources folder ships with the project's code.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            lock (Object.s_live) return Object.s_live.Where(o => type.IsInstanceOfType(o) && o).ToArray();
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();

        public static Object Load(string path) => null;

        public static T Load<T>(string path) where T : Object => null;
    }
}
