/*
 * Integer stat for hit points; Damageable subtracts from it and HealthMaxStat attaches its clamp
 * to it.
 */
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [AddComponentMenu("Wonderland/GameEntity/Stats/Health")]
    public class HealthStat : StatBase<int>
    {
        public override string IconPath { get => "GameEntity_HealthStatIcon"; }
    }
}
