// Stand-in for Unity's RenderTexture (UnityEngine): a render target holding its own pixels, blank (clear) unless written; nothing renders into it.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        // Rows bottom-up, as Texture2D's.
        internal Color[] m_Pixels;

        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            m_Pixels = new Color[System.Math.Max(0, width) * System.Math.Max(0, height)];
        }

        // The render target that ReadPixels reads from; null means the screen.
        public static RenderTexture active { get; set; }

        public int depth { get; set; }

        public override int width
        {
            get { return m_Width; }
            set { Resize(value, m_Height); }
        }

        public override int height
        {
            get { return m_Height; }
            set { Resize(m_Width, value); }
        }

        private void Resize(int w, int h)
        {
            if (w == m_Width && h == m_Height) return;
            m_Width = w;
            m_Height = h;
            m_Pixels = new Color[System.Math.Max(0, w) * System.Math.Max(0, h)];
        }
    }
}
