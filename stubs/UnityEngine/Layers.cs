// Stand-in for Unity's layers: the built-in layer names and the physics layer-collision matrices (all collide
// unless told otherwise); the simulation itself is the engine's.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_names, layerName);

        public static string LayerToName(int layer) => layer >= 0 && layer < s_names.Length ? s_names[layer] : "";

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) if (NameToLayer(n) >= 0) mask |= 1 << NameToLayer(n);
            return mask;
        }
    }

    public static class Physics
    {
        internal static readonly bool[,] s_ignore = new bool[32, 32];
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => s_ignore[layer1, layer2];
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) => s_ignore[layer1, layer2] = s_ignore[layer2, layer1] = ignore;
    }

    public static class Physics2D
    {
        internal static readonly bool[,] s_ignore = new bool[32, 32];
        // No simulation here: contacts come only through the messages the host sends.
        public static bool IsTouching(Collider2D collider1, Collider2D collider2) => false;
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => s_ignore[layer1, layer2];
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) => s_ignore[layer1, layer2] = s_ignore[layer2, layer1] = ignore;
    }
}
