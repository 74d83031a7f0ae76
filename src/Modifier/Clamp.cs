/*
 * Bounds a stat value between Min and Max as a StatModifier. Numbers are clamped to the range,
 * while vectors only have their length capped at Max.
 */
using UnityEngine;

namespace EVLETEC.Wonderland.Modifier
{
    [System.Serializable]
    public class Clamp: StatModifier
    {
        public float Min;
        public float Max;

        public Clamp(float min, float max)
        {
            Min = min;
            Max = max;
        }

        public override int Priority                            { get { return 100;                         } }

        /// <summary>
        /// The int is clamped as a float and then rounded, so with Max 2.4 a value of 5 becomes 2.4
        /// and then 2.
        /// </summary>
        public override int Apply(int value)                    { return Mathf.RoundToInt(Mathf.Clamp(value, Min, Max));    }
        public override float Apply(float value)                { return Mathf.Clamp(value, Min, Max);                      }
        /// <summary>
        /// Min is ignored here, so a vector of length 10 with Max 5 keeps its direction and gets
        /// length 5.
        /// </summary>
        public override Vector2 Apply(Vector2 value)            { return Vector2.ClampMagnitude(value, Max);                }
        public override Vector3 Apply(Vector3 value)            { return Vector3.ClampMagnitude(value, Max);                }

        public override string ToString()
        {
            return "[" + Min + " ; " + Max + "]";
        }
    }
}
