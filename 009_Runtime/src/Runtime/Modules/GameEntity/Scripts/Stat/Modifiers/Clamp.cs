using UnityEngine;

namespace EVLETEC.Wonderland.Modifier
{
    [System.Serializable]
    public class Clamp : StatModifier
    {
        public float Min;
        public float Max;

        public Clamp(float min, float max)
        {
            Min = min;
            Max = max;
        }

        public override int Apply(int value)
        {
            return Mathf.RoundToInt(Mathf.Clamp(value, Min, Max));
        }

        public override float Apply(float value)
        {
            return Mathf.Clamp(value, Min, Max);
        }
    }
}
