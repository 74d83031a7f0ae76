/*
 * Feeds 2D trigger and collision events into the shared entity set, and lets callers bring one
 * entity back in line with ForceRefresh.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EVLETEC.Wonderland
{
	[AddComponentMenu("Wonderland/GameEntity/Aspects/GameEntitySensor2D")]
	public class GameEntitySensor2D : GameEntitySensor
	{
		void OnTriggerEnter2D(Collider2D col)
		{
			DoOnEnter(col.gameObject);
		}

		void OnCollisionEnter2D(Collision2D col)
		{
			DoOnEnter(col.gameObject);
		}

		void OnTriggerExit2D(Collider2D col)
		{
			DoOnExit(col.gameObject);
		}

		void OnCollisionExit2D(Collision2D col)
		{
			DoOnExit(col.gameObject);
		}

        /// <summary>
        /// Checks current contact between the two Collider2D components and adds or removes the
        /// entity to match. OnEnter or OnExit is raised only when membership really changes. Both
        /// objects need a Collider2D.
        /// </summary>
        public void ForceRefresh(GameEntity ge)
        {
            if(Physics2D.IsTouching(ge.GetComponent<Collider2D>(), GetComponent<Collider2D>()))
            {
                if(_gameEntitiesInside.Add(ge))
                {
                    OnEnter?.Invoke(ge);
                }
            }
            else
            {
                if (_gameEntitiesInside.Remove(ge))
                {
                    OnExit?.Invoke(ge);
                }
            }
        }
	}
}
