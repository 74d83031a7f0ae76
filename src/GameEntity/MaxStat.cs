/*
 * Ties a float stat's value to a Clamp modifier on another stat. Each entity refresh attaches the
 * clamp to Target; the clamp is built once from 0 and this value. When this value changes, the
 * clamp's Max follows and the target is recomputed at once. Destruction detaches the clamp.
 */
using EVLETEC.Wonderland.Modifier;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    public abstract class MaxStat : StatBase<float>
    {
        Clamp _clamp;

        protected abstract IStat Target { get; }

        public override void OnRefresh()
        {
            var other = Target;

            if(other != null)
            {
                if(_clamp == null)
                {
                    _clamp = new Clamp(0, Value);
                }

                // StatBase keeps its modifiers in a set, so the refreshes that run on every stat's
                // Awake add the clamp only once.
                other.Add(_clamp);
            }
        }

        protected override void OnValueChanged()
        {
            if(_clamp != null)
            {
                _clamp.Max = Value;
            }

            var other = Target;

            if(other != null)
            {
                other.ForceUpdate();
                // ForceUpdate marks the target stale, so ApplyValue recomputes it now instead of
                // waiting.
                other.ApplyValue();
            }
        }

        void OnDestroy()
        {
            var other = Target;

            if(other != null && _clamp != null)
            {
                other.Remove(_clamp);
            }
        }
    }
}
