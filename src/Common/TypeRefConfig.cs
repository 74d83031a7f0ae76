using System;
using System.Collections.Generic;

namespace EVLETEC.Wonderland
{
    /// <summary>
    /// Attributes of a TypeRef field choosing the types its inspector popup lists
    /// </summary>
    public static class TypeRefConfig
    {
        /// <summary>
        /// All the types except those of the assemblies whose name contains one of these
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class IgnoreAttribute : Attribute
        {
            /// <summary>
            /// Each attribute targets fields only, at most once per field, since AllowMultiple is
            /// left false. Calling with no arguments gives an empty list.
            /// </summary>
            public List<string> Assemblies;

            public IgnoreAttribute( params string[] assemblies )
            {
                // The arguments are copied into a new list, so later changes to the passed array
                // don't affect it.
                Assemblies = new List<string>( assemblies );
            }
        }

        /// <summary>
        /// Only the types of the assemblies whose name contains one of these
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class AssembliesAttribute : Attribute
        {
            public List<string> Assemblies;

            public AssembliesAttribute( params string[] assemblies )
            {
                Assemblies = new List<string>( assemblies );
            }
        }

        /// <summary>
        /// Only these types (full names)
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class TypesAttribute : Attribute
        {
            /// <summary>
            /// Names as Type.FullName gives them, such as "N.C", or "N.Outer+Inner" for nested
            /// types.
            /// </summary>
            public List<string> Types;

            public TypesAttribute( params string[] types )
            {
                Types = new List<string>( types );
            }
        }

        /// <summary>
        /// Only the types that inherit from this one
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        public class InheritAttribute : Attribute
        {
            /// <summary>
            /// Types deriving from this one qualify.
            /// </summary>
            public Type Type;

            public InheritAttribute( Type type )
            {
                Type = type;
            }
        }
    }
}
