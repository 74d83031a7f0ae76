using System.Threading.Tasks;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    /// <summary>
    /// A state in the StateMachine
    /// </summary>
    public class StateBehaviour : MonoBehaviour, IState
    {
        #region IState Implementation
        /// <summary>
        /// The StateMachine that manages this state
        /// </summary>
        private StateMachine _machine;
        public StateMachine Machine
        {
            get
            {
                // Unity's overloaded equality also treats a destroyed machine as null, so the
                // lookup reruns then, and again on each access while none is found.
                if (_machine == null)
                {
                    // Searches this GameObject first, then its ancestors, returning null if none
                    // has a StateMachine.
                    _machine = GetComponentInParent<StateMachine>();
                }

                return _machine;
            }
        }

        /// <summary>
        /// Called when the state's GameObject and the state is enabled
        /// </summary>
        protected virtual void OnEnable() { }

        /// <summary>
        /// Called when this state is applied
        /// </summary>
        public virtual Task Enter()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called when this state is removed
        /// If another state is applied while the state is still being removed the new state will try to cancel the removal of this state
        /// </summary>
        public virtual Task Exit()
        {
            return Task.CompletedTask;
        }
        #endregion
    }
}
