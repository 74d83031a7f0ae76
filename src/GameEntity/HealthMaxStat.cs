/*
 * A max stat whose target is the HealthStat on the same object, so its clamp modifier is attached
 * to health.
 */
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [AddComponentMenu("Wonderland/GameEntity/Stats/HealthMax")]
    public class HealthMaxStat : MaxStat
    {
        public override string IconPath { get => "GameEntity_HealthStatMaxIcon"; }

        protected override IStat Target { get => GetComponent<HealthStat>(); }
    }
}
