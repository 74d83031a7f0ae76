/*
 * Contract for components that a ModularBehaviour initializes asynchronously and shuts down.
 */
using System.Threading.Tasks;

namespace EVLETEC.Wonderland
{
    public interface IModule
    {
        ModularBehaviour Owner { get; set; }
        Task InitModule();
        void ShutdownModule(bool isError);
    }
}
