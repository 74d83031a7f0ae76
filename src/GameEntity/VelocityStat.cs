/*
 * Float stat that Slowable adds slow modifiers to; it adds nothing to StatBase.
 */
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [AddComponentMenu("Wonderland/GameEntity/Stats/Velocity")]
    public class VelocityStat : StatBase<float>
    { }
}
