// Stand-in for Unity's audio assets: a clip is a named asset; playing sound is the engine's.
namespace UnityEngine
{
    /// <summary>
    /// Empty here; Unity's clip also carries length, channels and sample data.
    /// </summary>
    public sealed class AudioClip : Object { }
}
