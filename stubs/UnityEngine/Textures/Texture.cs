// Stand-in for Unity's Texture (UnityEngine): the base of the texture assets, with their size and filter mode.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        protected Texture() { }

        // Only render textures can be resized through these setters, as in Unity.
        public virtual int width
        {
            get { return m_Width; }
            set { throw new NotSupportedException("Texture.width can't be set on a " + GetType().Name + "."); }
        }

        public virtual int height
        {
            get { return m_Height; }
            set { throw new NotSupportedException("Texture.height can't be set on a " + GetType().Name + "."); }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }
}
