// Stand-in for Unity's rendering objects: a material is a named asset and a shader a type only; drawing is the
// engine's.
namespace UnityEngine
{
    public class Material : Object { }

    public sealed class Shader : Object { }
}
