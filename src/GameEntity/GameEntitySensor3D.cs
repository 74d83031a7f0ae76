/*
 * Feeds 3D trigger and collision enter and exit events into the shared entity set, so either kind
 * of contact counts as being inside.
 */
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [AddComponentMenu("Wonderland/GameEntity/Aspects/GameEntitySensor3D")]
    public class GameEntitySensor3D : GameEntitySensor
    {
        void OnTriggerEnter(Collider col)
        {
            DoOnEnter(col.gameObject);
        }

        void OnCollisionEnter(Collision col)
        {
            DoOnEnter(col.gameObject);
        }

        void OnTriggerExit(Collider col)
        {
            DoOnExit(col.gameObject);
        }

        void OnCollisionExit(Collision col)
        {
            DoOnExit(col.gameObject);
        }
    }
}
