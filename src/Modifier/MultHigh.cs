/*
 * Grouped modifier that multiplies by only the largest Value among all MultHigh modifiers on a
 * stat, at priority 5, after AddLow.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EVLETEC.Wonderland.Modifier
{
    [System.Serializable]
    public class MultHigh : StatModifier
    {
        public override int Priority { get => 5; }
        public override bool UseApply { get => false; }
        public override bool UseApplyAll { get => true; }

        public float Value;

        public MultHigh(float value)
        {
            Value = value;
        }

        public override int ApplyAll(int value, List<StatModifier> sms)
        {
            // Int stats use the float result, rounded to the nearest integer.
            return Mathf.RoundToInt(ApplyAll((float) value, sms));
        }

        public override float ApplyAll(float value, List<StatModifier> sms)
        {
            // Starts from this instance's Value and is raised by each MultHigh in the run:
            // multipliers of 1.2 and 1.5 apply x1.5 only.
            var modifiedValue = Value;

            foreach (var sm in sms)
            {
                if(sm is MultHigh am)
                {
                    modifiedValue = Mathf.Max(am.Value, modifiedValue);
                }
            }

            return value * modifiedValue;
        }

        public override string ToString()
        {
            return "> x " + Value;
        }
    }
}
