using System.Threading.Tasks;

namespace EVLETEC.Wonderland
{
    /// <summary>
    /// State that implements some kind of behaviour during its lifetime. Managed by a <see cref="StateMachine"/> 
    /// </summary>
    public interface IState
    {
        /// <summary>
        /// Owning machine of this state; StateBehaviour looks it up from its parents and may return
        /// null.
        /// </summary>
        StateMachine Machine { get; }

        /// <summary>
        /// Callback to begin the behaviour of this state
        /// </summary>
        Task Enter();

        /// <summary>
        /// Callback when behaviour of this state is removed
        /// </summary>
        Task Exit();
    }
}
