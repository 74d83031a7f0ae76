/*
 * Base class for behaviour components on a GameEntity. It caches the entity on first use, forwards
 * Owner to it and supplies the title and icon path shown in the editor; subclasses override
 * IconPath and EditorTitle.
 */
using UnityEngine;

namespace EVLETEC.Wonderland
{
    [RequireComponent(typeof(GameEntity))]
    public abstract class GameEntityAspect : MonoBehaviour, IManagedComponent
    {
        private GameEntity _entity;
        public GameEntity GameEntity
        {
            get
            {
                if (_entity == null)
                {
                    _entity = GetComponent<GameEntity>();
                }

                return _entity;
            }
        }

        public GameEntity Owner { get => GameEntity.Owner; }

        public virtual string EditorTitle { get => GetType().Name; }

        public virtual Texture2D EditorIcon { get => null; }

        public virtual string IconPath { get => "GameEntity_AspectIcon"; }

        protected virtual void OnValidate()
        {
            // HideFlags are reset when the required GameEntity is missing, so the component is
            // shown normally in the editor.
            if (GetComponent<GameEntity>() == null)
            {
                hideFlags = HideFlags.None;
            }
        }
    }
}
