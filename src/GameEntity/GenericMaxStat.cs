/*
 * Caps whichever IStat component type is chosen in the inspector, found on this GameObject; when
 * the chosen type is empty, Target is null and nothing is attached.
 */
using System;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [AddComponentMenu("Wonderland/GameEntity/Stats/GenericMax")]
    public abstract class GenericMaxStat : MaxStat
    {
        [TypeRefConfig.Inherit(typeof(IStat))]
        public TypeRef Stat;

        protected override IStat Target { get => Stat != null && Stat.Type == null ? null : GetComponent(Stat.Type) as IStat; }
    }
}
