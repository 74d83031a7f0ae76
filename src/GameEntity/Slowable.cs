/*
 * Receives slow modifiers from Slower components and applies them to the entity's VelocityStat.
 */
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [AddComponentMenu("Wonderland/GameEntity/Aspects/Slowable")]
    [RequireComponent(typeof(VelocityStat))]
    public class Slowable : GameEntityAspect
    {
        private VelocityStat _velocity;

        public System.Action<Slower, Slowable> OnAdd = (slower, self) => { };
        public System.Action<Slower, Slowable> OnRemove = (slower, self) => { };

        private void Awake()
        {
            _velocity = GetComponent<VelocityStat>();
        }

        public void Add(Slower slower)
        {
            // Get returns the same instance for a given Slower, so a second Add from it is
            // rejected by the stat's set and subscribes nothing.
            if(_velocity.Add(slower.SlowModifier.Get()))
            {
                OnAdd(slower, this);
                // Subscribing lets a Slower that is later disabled or destroyed remove its
                // modifier from every target it slowed.
                slower.OnSlowerDisabled += Remove;
            }
        }

        public void Remove(Slower slower)
        {
            if(_velocity.Remove(slower.SlowModifier.Get()))
            {
                OnRemove(slower, this);
                // Unsubscribing during that event does not affect the call already under way,
                // because a delegate's invocation list is fixed when it is invoked.
                slower.OnSlowerDisabled -= Remove;
            }
        }
    }
}
