/*
 * Class attribute carrying a list of types; it may be applied several times and is inherited by
 * subclasses.
 */
using System;

namespace EVLETEC.Wonderland
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireOptionnalModuleAttribute : Attribute
    {
        public Type[] Types { get; protected set; }

        public RequireOptionnalModuleAttribute(params Type[] types)
        {
            Types = types;
        }
    }
}
