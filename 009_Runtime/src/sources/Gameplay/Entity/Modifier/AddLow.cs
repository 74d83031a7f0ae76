using System.Collections.Generic;
using UnityEngine;

namespace EVLETEC.Wonderland.Modifier
{
    [System.Serializable]
    public class AddLow: StatModifier
    {
        public float Value;

        public AddLow(float value)
        {
            Value = value;
        }

        public override int Priority        { get { return 4;                           }   }
        public override bool UseApply       { get { return false;                       }   }
        public override bool UseApplyAll    { get { return true;                        }   }

        public override int ApplyAll(int value, List<StatModifier> sms)
        {
            return Mathf.RoundToInt(ApplyAll((float)value, sms));
        }
        public override float ApplyAll(float value, List<StatModifier> sms)
        {
            float val = Value;

            foreach (StatModifier sm in sms)
                if (sm is AddLow smt)
                    val = Mathf.Min(smt.Value, val);

            return value + val; 
        }

        public override string ToString()
        {
            return "> + " + Value;
        }
    }
}
