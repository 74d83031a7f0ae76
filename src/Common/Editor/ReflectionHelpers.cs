using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EVLETEC.Wonderland
{
    /// <summary>
    /// Helpers to look for the types of the loaded assemblies
    /// </summary>
    public static class ReflectionHelpers
    {
        /// <summary>
        /// Queried afresh on every access, so assemblies loaded later are included.
        /// </summary>
        public static IEnumerable<Assembly> Assemblies
        {
            get { return AppDomain.CurrentDomain.GetAssemblies(); }
        }

        /// <summary>
        /// All the types of the loaded assemblies
        /// </summary>
        public static List<Type> GetAllTypes()
        {
            return Assemblies.SelectMany(a =>
            {
                // When some types fail to load, the ones that did load are still returned. The
                // failed ones come back as null entries and are dropped.
                try { return a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
            }).ToList();
        }

        /// <summary>
        /// All the types inheriting from (or implementing) parent
        /// </summary>
        public static List<Type> GetAllTypes(Type parent)
        {
            // Excludes parent itself but keeps abstract types and interfaces deriving from it.
            return GetAllTypes().Where(t => t != parent && parent.IsAssignableFrom(t)).ToList();
        }

        /// <summary>
        /// The type of this full name in any loaded assembly, or null
        /// </summary>
        public static Type GetType(string fullName)
        {
            // When several assemblies define the name, the first in load order wins.
            return Assemblies.Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
        }

        public static bool NamespaceExists(string ns)
        {
            return GetAllTypes().Any(t => t.Namespace == ns);
        }
    }
}
