using System.Threading.Tasks;
using UnityEngine;

namespace EVLETEC.Wonderland
{
    /// <summary>
    /// Both lifecycle hooks are no-op defaults; subclasses override only those they need.
    /// </summary>
    public abstract class ModuleBehaviour : MonoBehaviour, IModule
    {
        public ModularBehaviour Owner { get; set; }

        /// <summary>
        /// Called by the <see cref="ModularBehaviour"/> to initialize the module.
        /// </summary>
        public virtual Task InitModule()
        {
            // Completes immediately when not overridden.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Called by the <see cref="ModularBehaviour"/> to shutdown the module.
        /// </summary>
        public virtual void ShutdownModule(bool isError = false) { }
    }
}
