/*
 * Keeps the set of GameEntities currently touching or overlapping this object and announces
 * changes to it. Subclasses turn physics callbacks into DoOnEnter and DoOnExit calls. Damager
 * reads the set on every tick, while Slower listens to OnEnter and OnExit.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    public abstract class GameEntitySensor : GameEntityAspect
    {
        protected HashSet<GameEntity> _gameEntitiesInside = new HashSet<GameEntity>();

        public override string IconPath { get => "GameEntity_SensorIcon"; }

        /// <summary>
        /// Returns a new copy each time, so callers may change the set while they iterate.
        /// </summary>
        public List<GameEntity> GameEntitiesInside { get => _gameEntitiesInside.ToList(); }

        public System.Action<GameEntity> OnEnter = (ge) => { };
        public System.Action<GameEntity> OnExit = (ge) => { };

        void OnDisable()
        {
            // Clears without notice: OnExit is not raised for the entities dropped here.
            _gameEntitiesInside.Clear();
        }

        protected void DoOnEnter(GameObject go)
        {
            var ge = go.GetComponent<GameEntity>();
            // Objects without a GameEntity are ignored. HashSet.Add returns false for an entity
            // already inside, so a trigger and a collision from the same entity raise OnEnter only
            // once.
            if (ge != null && _gameEntitiesInside.Add(ge))
            {
                OnEnter(ge);
            }
        }

        protected void DoOnExit(GameObject go)
        {
            var ge = go.GetComponent<GameEntity>();
            if (ge != null && _gameEntitiesInside.Remove(ge))
            {
                OnExit(ge);
            }
        }

        public bool Contains(GameEntity ge)
        {
            return _gameEntitiesInside.Contains(ge);
        }
    }
}
