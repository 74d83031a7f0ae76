// Stand-in for Unity's rendering objects: a material is a named asset; drawing is the engine's.
namespace UnityEngine
{
    public class Material : Object { }
}
