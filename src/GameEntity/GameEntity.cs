/*
 * Root component that every aspect and stat requires. It gives the entity an Owner, which falls
 * back to the entity itself when none is set. It lets stats re-run OnRefresh together and batches
 * their updates, applying each queued stat once in LateUpdate before emptying the queue.
 */
using EVLETEC.Wonderland.Modifier;
using System.Collections.Generic;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [AddComponentMenu("Wonderland/GameEntity/GameEntity")]
    public class GameEntity : MonoBehaviour
    {
        /// <summary>
        /// A set, so a stat whose value is set several times in one frame is applied only once.
        /// </summary>
        HashSet<IStat> _refreshList = new HashSet<IStat>();

        [Tooltip("Owner of the entity (ex: if entity is a bullet spawned by an other entity)")]
        [SerializeField] GameEntity _owner;
        public GameEntity Owner { get => _owner != null ? _owner : this; set => _owner = value; }

        public void Refresh()
        {
            foreach (var stat in GetComponents<IStat>())
            {
                stat.OnRefresh();
            }
        }

        void LateUpdate()
        {
            foreach (var stat in _refreshList)
            {
                stat.ApplyValue();
            }

            _refreshList.Clear();
        }

        public void AddToRefreshList(IStat stat)
        {
            _refreshList.Add(stat);
        }
    }
}
