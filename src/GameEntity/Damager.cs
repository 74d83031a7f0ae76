/*
 * Deals Damage over and over to every enabled Damageable that its sensor currently holds. Start
 * looks up the sensor once and, if it is present, runs Tick forever, hitting each entity every
 * DamageTick seconds. Damageable's invulnerability window caps the real rate: with a tick of 0.1
 * and a window of 2 seconds, a target takes one hit every 2 seconds.
 */
using System.Collections;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [AddComponentMenu("Wonderland/GameEntity/Aspects/Damager")]
    public class Damager : GameEntityAspect
    {
        public int Damage = 1;
        [Tooltip("If non zero, the time between each Damage application.")]
        public float DamageTick = .1f;

        public override string IconPath { get => "GameEntity_DamagerIcon"; }

        public virtual void Start()
        {
            GameEntitySensor ges = GetComponent<GameEntitySensor>();
            if (ges != null)
            {
                StartCoroutine(Tick(ges));
            }
            else
            {
                Debug.LogWarning("Damager Aspect requires a GameEntitySensor");
            }
        }

        private IEnumerator Tick(GameEntitySensor sensor)
        {
            while (true)
            {
                foreach (var ge in sensor.GameEntitiesInside)
                {
                    // The copied list can still hold entities destroyed since they entered;
                    // Unity's null comparison skips them.
                    if (ge == null) continue;
                    Damageable d = ge.GetComponent<Damageable>();
                    if (d != null && d.enabled)
                    {
                        OnHit(d);
                    }
                }

                yield return new WaitForSeconds(DamageTick);
            }
        }

        /// <summary>
        /// Subclasses can override this to change how a hit is delivered.
        /// </summary>
        protected virtual void OnHit(Damageable damageable)
        {
            damageable.TakeDamage(this);
        }
    }
}
