// Stand-in for Unity's rendering objects: a shader is its name (Shader.Find gives one shader per name),
// materials and property blocks keep the properties set on them, a renderer keeps its materials and its
// property block. Drawing is the engine's: nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        /// <summary>
        /// Never gives null: an unknown name makes and keeps a new Shader of that name, while
        /// Unity's Shader.Find returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name)
        {
            lock (s_shaders)
            {
                if (!s_shaders.TryGetValue(name, out var s) || !s) s_shaders[name] = s = new Shader { name = name };
                return s;
            }
        }
    }

    public class Material : Object
    {
        internal Dictionary<string, object> m_props = new Dictionary<string, object>();

        public Shader shader { get; set; }

        public Material(Shader shader) => this.shader = shader;

        internal Material(Material source) : this(source.shader) => m_props = new Dictionary<string, object>(source.m_props);

        public void SetFloat(string name, float value) => m_props[name] = value;
        public float GetFloat(string name) => m_props.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetMatrixArray(string name, Matrix4x4[] values) => m_props[name] = values.ToArray();
        public Matrix4x4[] GetMatrixArray(string name) => (m_props.TryGetValue(name, out var v) ? v as Matrix4x4[] : null)?.ToArray();
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<string, object> m_props = new Dictionary<string, object>();

        public void SetFloat(string name, float value) => m_props[name] = value;
        public float GetFloat(string name) => m_props.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetMatrixArray(string name, Matrix4x4[] values) => m_props[name] = values.ToArray();
        public Matrix4x4[] GetMatrixArray(string name) => (m_props.TryGetValue(name, out var v) ? v as Matrix4x4[] : null)?.ToArray();
    }

    public class Renderer : Component
    {
        Dictionary<string, object> m_block = new Dictionary<string, object>();

        public Material[] sharedMaterials { get; set; } = new Material[0];

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.m_props = new Dictionary<string, object>(m_block);

        public void SetPropertyBlock(MaterialPropertyBlock properties) => m_block = new Dictionary<string, object>(properties.m_props);
    }

    public class SpriteRenderer : Renderer { }
}
