// Stand-in for Unity's rendering objects: a shader is a type only here (rendering is the engine's).
namespace UnityEngine
{
    public sealed class Shader : Object { }
}
