// Stand-in for Unity's Texture2D (UnityEngine): a texture with real CPU pixel storage (rows bottom-up, y = 0 is the bottom row).
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        // width * height colours, row by row from the bottom row.
        internal Color[] m_Pixels;
        private TextureFormat m_Format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Failed to create texture because of invalid parameters.");
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
            m_Pixels = new Color[width * height];
        }

        public TextureFormat format => m_Format;

        private static Texture2D s_WhiteTexture;

        // A 4x4 white texture.
        public static Texture2D whiteTexture
        {
            get
            {
                if (s_WhiteTexture == null)
                {
                    var t = new Texture2D(4, 4) { name = "UnityWhite" };
                    for (int i = 0; i < t.m_Pixels.Length; i++) t.m_Pixels[i] = Color.white;
                    s_WhiteTexture = t;
                }
                return s_WhiteTexture;
            }
        }

        // Out-of-range coordinates repeat (the default wrap mode).
        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            x %= m_Width; if (x < 0) x += m_Width;
            y %= m_Height; if (y < 0) y += m_Height;
            return m_Pixels[y * m_Width + x];
        }

        // Out-of-range coordinates are ignored. 8-bit formats keep the colour clamped to [0, 1] and rounded to 1/255.
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = Store(color);
        }

        // A copy of all pixels, row by row from the bottom row.
        public Color[] GetPixels()
        {
            return (Color[])m_Pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (colors.Length < m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Store(colors[i]);
        }

        // Uploads to the GPU in Unity; the pixels here are already stored.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // Copies the source rectangle of RenderTexture.active (or of the blank screen when there is none) to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture rt = RenderTexture.active;
            int srcW, srcH;
            Color[] src;
            if (rt != null) { srcW = rt.m_Width; srcH = rt.m_Height; src = rt.m_Pixels; }
            else { srcW = Screen.width; srcH = Screen.height; src = null; }
            int sx0 = (int)System.Math.Floor(source.x), sy0 = (int)System.Math.Floor(source.y);
            int w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
            {
                int sy = sy0 + j, dy = destY + j;
                if (sy < 0 || sy >= srcH || dy < 0 || dy >= m_Height) continue;
                for (int i = 0; i < w; i++)
                {
                    int sx = sx0 + i, dx = destX + i;
                    if (sx < 0 || sx >= srcW || dx < 0 || dx >= m_Width) continue;
                    Color c = src != null ? src[sy * srcW + sx] : Color.black;
                    m_Pixels[dy * m_Width + dx] = Store(c);
                }
            }
        }

        // Replaces size, format and pixels (used by ImageConversion.LoadImage).
        internal void Replace(int width, int height, TextureFormat textureFormat, Color[] pixels)
        {
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
            m_Pixels = new Color[width * height];
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Store(pixels[i]);
        }

        // What the format keeps of a colour.
        private Color Store(Color c)
        {
            switch (m_Format)
            {
                case TextureFormat.RGBAFloat:
                case TextureFormat.RGBAHalf:
                    return c;
                case TextureFormat.RGB24:
                    c.a = 1f;
                    break;
                case TextureFormat.Alpha8:
                    c.r = 1f; c.g = 1f; c.b = 1f;
                    break;
            }
            return (Color)(Color32)c;
        }
    }
}
