/*
 * Base class for stat modifiers, passing values through unchanged for every supported value type.
 * StatBase sorts modifiers by Priority and calls Apply on those with UseApply. For each run of
 * same-type modifiers with UseApplyAll, it calls ApplyAll once with the whole run. Subclasses
 * override only the typed overloads they need, and any type left alone returns the value
 * unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [System.Serializable]
    public class StatModifier
    {
        /// <summary>
        /// Lower values run first; the shown modifiers range from 0 for Add to 7 for MultLow.
        /// </summary>
        public virtual int Priority { get => 0; }
        /// <summary>
        /// When true, StatBase passes the value through Apply for this modifier on its own.
        /// </summary>
        public virtual bool UseApply { get => true; }
        /// <summary>
        /// When true, StatBase groups this modifier with neighbouring modifiers of the same
        /// concrete type and calls ApplyAll once for the group.
        /// </summary>
        public virtual bool UseApplyAll { get => false; }

        /// <summary>
        /// Bridges the generic stat type to a typed overload: the value is boxed, cast to the
        /// matched type, and the result is cast back to T. For a StatBase&lt;float&gt;, T is float
        /// and Apply(float) runs. A type not listed here, such as bool, is returned unchanged and
        /// no subclass code runs.
        /// </summary>
        public T Apply<T>(T value)
        {
            if(typeof(T).Equals(typeof(int))) return (T) (System.Object) Apply((int) (System.Object) value);
            if(typeof(T).Equals(typeof(float))) return (T) (System.Object) Apply((float) (System.Object) value);
            if(typeof(T).Equals(typeof(ushort))) return (T) (System.Object) Apply((ushort) (System.Object) value);
            if(typeof(T).Equals(typeof(short))) return (T) (System.Object) Apply((short) (System.Object) value);
            if(typeof(T).Equals(typeof(long))) return (T) (System.Object) Apply((long) (System.Object) value);
            if(typeof(T).Equals(typeof(ulong))) return (T) (System.Object) Apply((ulong) (System.Object) value);
            if(typeof(T).Equals(typeof(double))) return (T) (System.Object) Apply((double) (System.Object) value);
            if(typeof(T).Equals(typeof(string))) return (T) (System.Object) Apply((string) (System.Object) value);
            if(typeof(T).Equals(typeof(Vector2))) return (T) (System.Object) Apply((Vector2) (System.Object) value);
            if(typeof(T).Equals(typeof(Vector3))) return (T) (System.Object) Apply((Vector3) (System.Object) value);

            return value;
        }

        /// <summary>
        /// These defaults return the value as given. Overriding one overload leaves the others
        /// passing values through, so a modifier written for float stats does nothing to an int
        /// stat unless it also overrides Apply(int).
        /// </summary>
        public virtual int Apply(int value)
        {
            return value;
        }

        public virtual float Apply(float value)
        {
            return value;
        }

        public virtual ushort Apply(ushort value)
        {
            return value;
        }

        public virtual short Apply(short value)
        {
            return value;
        }

        public virtual long Apply(long value)
        {
            return value;
        }

        public virtual ulong Apply(ulong value)
        {
            return value;
        }

        public virtual double Apply(double value)
        {
            return value;
        }

        public virtual string Apply(string value)
        {
            return value;
        }

        public virtual Vector2 Apply(Vector2 value)
        {
            return value;
        }

        public virtual Vector3 Apply(Vector3 value)
        {
            return value;
        }

        /// <summary>
        /// Uses the same boxing dispatch as Apply&lt;T&gt; and passes the run along unchanged, so
        /// the override can read every modifier in it.
        /// </summary>
        public T ApplyAll<T>(T value, List<StatModifier> sms)
        {
            if(typeof(T).Equals(typeof(int))) return (T) (System.Object) ApplyAll((int) (System.Object) value, sms);
            if(typeof(T).Equals(typeof(float))) return (T) (System.Object) ApplyAll((float) (System.Object) value, sms);
            if(typeof(T).Equals(typeof(ushort))) return (T) (System.Object) ApplyAll((ushort) (System.Object) value, sms);
            if(typeof(T).Equals(typeof(short))) return (T) (System.Object) ApplyAll((short) (System.Object) value, sms);
            if(typeof(T).Equals(typeof(long))) return (T) (System.Object) ApplyAll((long) (System.Object) value, sms);
            if(typeof(T).Equals(typeof(ulong))) return (T) (System.Object) ApplyAll((ulong) (System.Object) value, sms);
            if(typeof(T).Equals(typeof(double))) return (T) (System.Object) ApplyAll((double) (System.Object) value, sms);
            if(typeof(T).Equals(typeof(string))) return (T) (System.Object) ApplyAll((string) (System.Object) value, sms);
            if(typeof(T).Equals(typeof(Vector2))) return (T) (System.Object) ApplyAll((Vector2) (System.Object) value, sms);
            if(typeof(T).Equals(typeof(Vector3))) return (T) (System.Object) ApplyAll((Vector3) (System.Object) value, sms);

            return value;
        }

        /// <summary>
        /// These defaults return the value as given; the grouped subclasses override the float
        /// version and route int through it with rounding.
        /// </summary>
        public virtual int ApplyAll(int value, List<StatModifier> sms)
        {
            return value;
        }

        public virtual float ApplyAll(float value, List<StatModifier> sms)
        {
            return value;
        }

        public virtual ushort ApplyAll(ushort value, List<StatModifier> sms)
        {
            return value;
        }

        public virtual short ApplyAll(short value, List<StatModifier> sms)
        {
            return value;
        }

        public virtual long ApplyAll(long value, List<StatModifier> sms)
        {
            return value;
        }

        public virtual ulong ApplyAll(ulong value, List<StatModifier> sms)
        {
            return value;
        }

        public virtual double ApplyAll(double value, List<StatModifier> sms)
        {
            return value;
        }

        public virtual string ApplyAll(string value, List<StatModifier> sms)
        {
            return value;
        }

        public virtual Vector2 ApplyAll(Vector2 value, List<StatModifier> sms)
        {
            return value;
        }

        public virtual Vector3 ApplyAll(Vector3 value, List<StatModifier> sms)
        {
            return value;
        }
    }
}
