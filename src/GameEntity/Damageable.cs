/*
 * Reduces an entity's HealthStat when it is hit and handles short invulnerability and death. A
 * Damager, or any caller with a raw amount, calls TakeDamage. The method subtracts the damage from
 * health and raises OnTakeDamage. If health has run out, it raises OnDie, keeps IsInvincible on
 * for good and schedules destruction; otherwise it opens a timed invulnerability window.
 */
using System.Collections;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [AddComponentMenu("Wonderland/GameEntity/Aspects/Damageable")]
    [RequireComponent(typeof(HealthStat))]
    public class Damageable : GameEntityAspect
    {
        /// <summary>
        /// Seconds of invulnerability after a non-lethal hit; zero or less skips the window. With
        /// 2, a hit at time 5 blocks every later hit until about time 7.
        /// </summary>
        public float InvincibilityDuration = 2;
        public bool IsInvincible { get; set; }
        public bool DestroyOnDeath = true;

        protected HealthStat _health;
        public override string IconPath { get => "GameEntity_DamageableIcon"; }

        /// <summary>
        /// Handlers start as empty lambdas, so they can be called without a null check; they
        /// receive the Damager, or null from the int overload.
        /// </summary>
        public System.Action<Damager> OnTakeDamage = damager => { };
        public System.Action<Damager> OnDie = damager => { };

        protected virtual void Awake()
        {
            _health = GetComponent<HealthStat>();
        }

        public virtual void TakeDamage(Damager damager)
        {
            // Hits that are ignored raise no events and leave health unchanged.
            if (IsInvincible) return;

            _health.Value -= damager.Damage;
            OnTakeDamage(damager);

            if (_health.Value <= 0)
            {
                OnDie(damager);
                // Staying invincible after death stops later hits from raising OnDie again.
                IsInvincible = true;

                if (DestroyOnDeath)
                {
                    StartCoroutine(DestroyAfter());
                }
            }
            else if (InvincibilityDuration > 0)
            {
                IsInvincible = true;
                StartCoroutine(InvicibilityTimeRoutine());
            }
        }

        public virtual void TakeDamage(int damage)
        {
            if (IsInvincible) return;

            _health.Value -= damage;
            // There is no Damager on this path, so handlers receive null.
            OnTakeDamage(null);

            if (_health.Value <= 0)
            {
                OnDie(null);
                IsInvincible = true;

                if (DestroyOnDeath)
                {
                    StartCoroutine(DestroyAfter());
                }
            }
            else if (InvincibilityDuration > 0)
            {
                IsInvincible = true;
                StartCoroutine(InvicibilityTimeRoutine());
            }
        }

        protected virtual IEnumerator DestroyAfter()
        {
            // Destruction waits until the frame ends, so scripts that react to OnDie during this
            // frame still see the object.
            yield return new WaitForEndOfFrame();
            Destroy(gameObject);
        }

        protected virtual IEnumerator InvicibilityTimeRoutine()
        {
            yield return new WaitForSeconds(InvincibilityDuration);
            IsInvincible = false;
        }
    }
}
