/*
 * Extension checks that report whether a delegate taking zero, one or two arguments is non-null
 * and has at least one subscriber.
 */
using System;

namespace EVLETEC.Wonderland
{
    public static class ActionExtensions
    {
        public static bool HasInvocation(this Action action)
        {
            // The null check runs first, so a null delegate returns false instead of throwing.
            return action != null && action.GetInvocationList().Length != 0;
        }
        
        public static bool HasInvocation<T>(this Action<T> action)
        {
            return action != null && action.GetInvocationList().Length != 0;
        }
        
        public static bool HasInvocation<T,U>(this Action<T,U> action)
        {
            return action != null && action.GetInvocationList().Length != 0;
        }
    }
    
    
}
