/*
 * Applies its configured modifier to the velocity of each Slowable entity inside its sensor. Start
 * subscribes to the sensor's enter and exit events: an entry calls Slowable.Add and an exit calls
 * Slowable.Remove. Each slowed target subscribes to OnSlowerDisabled, which is raised when this
 * component is disabled or destroyed, so every target drops the modifier. Re-enabling replays
 * entry for the entities already inside.
 */
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [AddComponentMenu("Wonderland/GameEntity/Aspects/Slower")]
    public class Slower : GameEntityAspect
    {
        /// <summary>
        /// A multLow of 0.5 and a multLow of 0.3 on two slowers scale velocity by 0.3 only, because
        /// MultLow keeps the smallest value.
        /// </summary>
        public ModifierConfig SlowModifier;
        public override string EditorTitle { get => base.EditorTitle + " - " + (enabled ? "Enabled" : "Disabled"); }

        public System.Action<Slower, Slowable> OnAdd = (slower, self) => { };
        public System.Action<Slower, Slowable> OnRemove = (slower, self) => { };
        public System.Action<Slower> OnSlowerDisabled = (slower) => { };

        public void Start()
        {
            GameEntitySensor ges = GetComponent<GameEntitySensor>();
            if (ges != null)
            {
                ges.OnEnter += OnGameEntityEnter;
                ges.OnExit += OnGameEntityExit;
            }
            else
            {
                Debug.LogWarning("Slower Aspect requires a GameEntitySensor");
            }
        }

        void OnDestroy()
        {
            GameEntitySensor ges = GetComponent<GameEntitySensor>();
            if(ges != null)
            {
                ges.OnEnter -= OnGameEntityEnter;
                ges.OnExit -= OnGameEntityExit;
            }

            OnSlowerDisabled(this);
        }

        void OnGameEntityEnter(GameEntity other)
        {
            // Contacts are ignored while the component is disabled; OnEnable catches up on the
            // entities already inside.
            if(!enabled) return;

            var slowable = other.GetComponent<Slowable>();

            if (slowable)
            {
                slowable.Add(this);
                // This OnAdd fires even when the Slowable already held the modifier; Slowable's
                // own OnAdd fires only on a real addition.
                OnAdd(this, slowable);
            }
        }

        void OnGameEntityExit(GameEntity other)
        {
            if(!enabled) return;

            var slowable = other.GetComponent<Slowable>();

            if (slowable)
            {
                // For an entity whose modifier was never added, the stat's set reports false and
                // nothing changes.
                slowable.Remove(this);
                OnRemove(this, slowable);
            }
        }

        void OnEnable()
        {
            GameEntitySensor ges = GetComponent<GameEntitySensor>();
            if(ges == null) return;

            // The sensor hands over a copy of its set, so the Add calls made here cannot disturb
            // the loop.
            foreach(var ge in ges.GameEntitiesInside)
            {
                OnGameEntityEnter(ge);
            }
        }

        void OnDisable()
        {
            OnSlowerDisabled(this);
        }
    }
}
