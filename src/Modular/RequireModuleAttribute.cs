/*
 * Lists module types a class needs initialized first; the attribute can be repeated and is
 * inherited, and ModularBehaviour merges all the lists.
 */
using System;

namespace EVLETEC.Wonderland
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireModuleAttribute : Attribute
    {
        public Type[] Types { get; protected set; }

        public RequireModuleAttribute(params Type[] types)
        {
            Types = types;
        }
    }
}
