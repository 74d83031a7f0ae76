/*
 * Multiplies the stat by its Value, applied on its own at priority 1, so several Mult modifiers
 * compound: 1.5 and 2 together give x3.
 */
using UnityEngine;

namespace EVLETEC.Wonderland.Modifier
{
    [System.Serializable]
    public class Mult : StatModifier
    {
        public override int Priority { get => 1; }

        public float Value;

        public Mult(float value)
        {
            Value = value;
        }

        public override int Apply(int value)
        {
            // For int stats the product is rounded, so 9 x 0.3 gives 3.
            return Mathf.RoundToInt(value * Value);
        }

        public override float Apply(float value)
        {
            return value * Value;
        }

        public override string ToString()
        {
            return "x " + Value;
        }
    }
}
