/*
 * Holds a class-typed value and adds itself to a shared container list when a value is set, so the
 * container can find it later. ClearVar raises OnReset, clears the value and removes the variable
 * from that list.
 */
using System;

namespace EVLETEC.Wonderland
{
    public class StaticSessionVariable<T> : IStaticSessionVariable where T : class
    {
        public Action OnReset { get; set; }

        private T _value;   
        public T Value 
        { 
            get { return _value; }
            set 
            { 
                _value = value;
                // The Contains check keeps the variable in the list only once, however often it is
                // set.
                if (!StaticSessionVariableContainer.Statics.Contains(this))
                {
                    StaticSessionVariableContainer.Statics.Add(this);
                }
            } 
        }

        public StaticSessionVariable()
        {
        }
        
        public StaticSessionVariable(T value)
        {
            Value = value;
        }

        public void ClearVar()
        {
            OnReset?.Invoke();
            // Setting null through Value adds this back to the list, so the Remove call after it
            // is what unregisters the variable.
            Value = null;
            StaticSessionVariableContainer.Statics.Remove(this);
        }
    }
}
