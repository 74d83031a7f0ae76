/*
 * Adds its Value to the stat, applied on its own at the default priority 0, ahead of Mult.
 */
using UnityEngine;

namespace EVLETEC.Wonderland.Modifier
{
    [System.Serializable]
    public class Add : StatModifier
    {

        public float Value;

        public Add(float value)
        {
            Value = value;
        }

        public override int Apply(int value)
        {
            // For int stats the Value is rounded first, so an Add of 0.4 leaves an int stat
            // unchanged while a float stat gains 0.4.
            return value + Mathf.RoundToInt(Value);
        }

        public override float Apply(float value)
        {
            return value + Value;
        }

        public override string ToString()
        {
            return "+ " + Value;
        }
    }
}
