/*
 * Grouped modifier that sums the Values of all MultList modifiers on a stat and multiplies by one
 * plus that sum, at priority 3.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EVLETEC.Wonderland.Modifier
{
    [System.Serializable]
    public class MultList : StatModifier
    {
        public override int Priority { get => 3; }
        public override bool UseApply { get => false; }
        public override bool UseApplyAll { get => true; }

        public float Value;

        public MultList(float value)
        {
            Value = value;
        }

        public override int ApplyAll(int value, List<StatModifier> sms)
        {
            // Int stats round the float result.
            return Mathf.RoundToInt(ApplyAll((float) value, sms));
        }

        public override float ApplyAll(float value, List<StatModifier> sms)
        {
            // Starts at zero rather than at this instance's Value; the instance is still counted
            // whenever it is in the list, as it is when StatBase calls it. Values 0.1 and 0.2 give
            // x1.3, and an empty list gives x1.
            var modifiedValue = 0f;

            foreach (var sm in sms)
            {
                if(sm is MultList am)
                {
                    modifiedValue += am.Value;
                }
            }

            return value * (1 + modifiedValue);
        }

        public override string ToString()
        {
            return "+ x " + Value;
        }
    }
}
