// Stand-in for Unity's ImageConversion (UnityEngine): a real PNG encoder (RGBA 8-bit) and decoder for Texture2D.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            // Always writes an 8-bit RGBA PNG, whatever the texture's format, while Unity writes a
            // PNG with no alpha channel for an RGB24 texture.
            return EncodePng(tex.m_Width, tex.m_Height, tex.m_Pixels);
        }

        // Replaces the texture's size and pixels with the PNG's (format ARGB32). False when the data is not a PNG this can read.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            // markNonReadable is ignored, so the pixels stay readable, while in Unity true makes
            // the texture non-readable. Only PNG data is read: JPG data gives false, though
            // Unity's LoadImage also loads JPG.
            if (tex == null) throw new ArgumentNullException(nameof(tex));
            if (!TryDecodePng(data, out int width, out int height, out Color[] pixels)) return false;
            tex.Replace(width, height, TextureFormat.ARGB32, pixels);
            return true;
        }

        private static readonly byte[] s_Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        // pixels: width * height colours, rows bottom-up (Texture2D's order). PNG rows are top-down.
        internal static byte[] EncodePng(int width, int height, Color[] pixels)
        {
            int stride = width * 4;
            byte[] raw = new byte[(stride + 1) * height];
            for (int py = 0; py < height; py++)
            {
                int rowStart = py * (stride + 1);
                raw[rowStart] = 0; // filter: none
                int src = (height - 1 - py) * width;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[src + x];
                    int o = rowStart + 1 + x * 4;
                    raw[o] = c.r; raw[o + 1] = c.g; raw[o + 2] = c.b; raw[o + 3] = c.a;
                }
            }

            var png = new MemoryStream();
            png.Write(s_Signature, 0, s_Signature.Length);

            byte[] ihdr = new byte[13];
            WriteUInt32(ihdr, 0, (uint)width);
            WriteUInt32(ihdr, 4, (uint)height);
            ihdr[8] = 8;  // bit depth
            ihdr[9] = 6;  // colour type: RGBA
            ihdr[10] = 0; // compression: deflate
            ihdr[11] = 0; // filter method
            ihdr[12] = 0; // no interlace
            WriteChunk(png, "IHDR", ihdr);
            WriteChunk(png, "IDAT", ZlibCompress(raw));
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte[] ZlibCompress(byte[] data)
        {
            var ms = new MemoryStream();
            ms.WriteByte(0x78); // CMF: deflate, 32K window
            ms.WriteByte(0x9C); // FLG: default level, (CMF*256 + FLG) % 31 == 0
            using (var deflate = new DeflateStream(ms, CompressionLevel.Optimal, true))
                deflate.Write(data, 0, data.Length);
            uint adler = Adler32(data);
            ms.WriteByte((byte)(adler >> 24)); ms.WriteByte((byte)(adler >> 16)); ms.WriteByte((byte)(adler >> 8)); ms.WriteByte((byte)adler);
            return ms.ToArray();
        }

        private static uint Adler32(byte[] data)
        {
            uint a = 1, b = 0;
            int i = 0;
            while (i < data.Length)
            {
                int end = System.Math.Min(i + 5552, data.Length);
                for (; i < end; i++) { a += data[i]; b += a; }
                a %= 65521; b %= 65521;
            }
            return (b << 16) | a;
        }

        private static uint[] s_CrcTable;

        private static uint Crc32(byte[] type, byte[] data)
        {
            if (s_CrcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                s_CrcTable = table;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte t in type) crc = s_CrcTable[(crc ^ t) & 0xFF] ^ (crc >> 8);
            foreach (byte t in data) crc = s_CrcTable[(crc ^ t) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[4];
            WriteUInt32(head, 0, (uint)data.Length);
            s.Write(head, 0, 4);
            byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            WriteUInt32(head, 0, Crc32(typeBytes, data));
            s.Write(head, 0, 4);
        }

        private static void WriteUInt32(byte[] b, int o, uint v)
        {
            b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
        }

        private static uint ReadUInt32(byte[] b, int o) => ((uint)b[o] << 24) | ((uint)b[o + 1] << 16) | ((uint)b[o + 2] << 8) | b[o + 3];

        // Decodes grey, RGB, palette, grey+alpha and RGBA PNGs (bit depths 1-16, interlaced or not, tRNS transparency).
        // pixels come back bottom-up.
        internal static bool TryDecodePng(byte[] data, out int width, out int height, out Color[] pixels)
        {
            width = height = 0;
            pixels = null;
            try { return Decode(data, ref width, ref height, ref pixels); }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is IndexOutOfRangeException || e is ArgumentException || e is OverflowException)
            {
                width = height = 0; pixels = null;
                return false;
            }
        }

        private static bool Decode(byte[] data, ref int width, ref int height, ref Color[] pixels)
        {
            if (data == null || data.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (data[i] != s_Signature[i]) return false;

            int bitDepth = 0, colorType = -1, interlace = 0;
            byte[] palette = null, trns = null;
            var idat = new MemoryStream();
            int pos = 8;
            bool sawHeader = false;
            while (pos + 8 <= data.Length)
            {
                int len = (int)ReadUInt32(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int start = pos + 8;
                if (len < 0 || start + len > data.Length) return false;
                if (type == "IHDR")
                {
                    width = (int)ReadUInt32(data, start);
                    height = (int)ReadUInt32(data, start + 4);
                    bitDepth = data[start + 8];
                    colorType = data[start + 9];
                    if (data[start + 10] != 0 || data[start + 11] != 0) return false;
                    interlace = data[start + 12];
                    sawHeader = true;
                }
                else if (type == "PLTE") { palette = new byte[len]; Buffer.BlockCopy(data, start, palette, 0, len); }
                else if (type == "tRNS") { trns = new byte[len]; Buffer.BlockCopy(data, start, trns, 0, len); }
                else if (type == "IDAT") idat.Write(data, start, len);
                else if (type == "IEND") break;
                pos = start + len + 4;
            }
            if (!sawHeader || width <= 0 || height <= 0 || interlace > 1) return false;

            int channels;
            switch (colorType)
            {
                case 0: channels = 1; break;
                case 2: channels = 3; break;
                case 3: channels = 1; if (palette == null) return false; break;
                case 4: channels = 2; break;
                case 6: channels = 4; break;
                default: return false;
            }
            bool depthOk = bitDepth == 8 || bitDepth == 16 || ((colorType == 0 || colorType == 3) && (bitDepth == 1 || bitDepth == 2 || bitDepth == 4));
            if (!depthOk || (colorType == 3 && bitDepth == 16)) return false;

            byte[] raw = ZlibDecompress(idat.ToArray());
            if (raw == null) return false;

            int bitsPerPixel = channels * bitDepth;
            int filterBpp = System.Math.Max(1, bitsPerPixel / 8);
            int maxValue = (1 << bitDepth) - 1;
            var result = new Color[width * height];

            // Adam7 passes: x start, y start, x step, y step. A non-interlaced image is one pass over everything.
            int[][] passes = interlace == 0
                ? new[] { new[] { 0, 0, 1, 1 } }
                : new[] { new[] { 0, 0, 8, 8 }, new[] { 4, 0, 8, 8 }, new[] { 0, 4, 4, 8 }, new[] { 2, 0, 4, 4 }, new[] { 0, 2, 2, 4 }, new[] { 1, 0, 2, 2 }, new[] { 0, 1, 1, 2 } };

            int offset = 0;
            var sample = new int[4];
            foreach (int[] p in passes)
            {
                int pw = (width - p[0] + p[2] - 1) / p[2];
                int ph = (height - p[1] + p[3] - 1) / p[3];
                if (pw <= 0 || ph <= 0) continue;
                int stride = (pw * bitsPerPixel + 7) / 8;
                byte[] prev = new byte[stride], cur = new byte[stride];
                for (int row = 0; row < ph; row++)
                {
                    if (offset + 1 + stride > raw.Length) return false;
                    int filter = raw[offset];
                    Buffer.BlockCopy(raw, offset + 1, cur, 0, stride);
                    offset += 1 + stride;
                    if (!Unfilter(filter, cur, prev, filterBpp)) return false;

                    int py = p[1] + row * p[3];
                    for (int col = 0; col < pw; col++)
                    {
                        for (int ch = 0; ch < channels; ch++)
                            sample[ch] = ReadSample(cur, (col * channels + ch) * bitDepth, bitDepth);
                        int px = p[0] + col * p[2];
                        result[(height - 1 - py) * width + px] = ToColor(colorType, sample, maxValue, palette, trns);
                    }
                    var t = prev; prev = cur; cur = t;
                }
            }
            pixels = result;
            return true;
        }

        private static byte[] ZlibDecompress(byte[] z)
        {
            if (z.Length < 2) return null;
            int cmf = z[0], flg = z[1];
            if ((cmf & 0x0F) != 8 || ((cmf << 8) | flg) % 31 != 0 || (flg & 0x20) != 0) return null;
            using (var input = new MemoryStream(z, 2, z.Length - 2))
            using (var inflate = new DeflateStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                inflate.CopyTo(output);
                return output.ToArray();
            }
        }

        private static bool Unfilter(int filter, byte[] cur, byte[] prev, int bpp)
        {
            int n = cur.Length;
            switch (filter)
            {
                case 0: return true;
                case 1: for (int i = bpp; i < n; i++) cur[i] = (byte)(cur[i] + cur[i - bpp]); return true;
                case 2: for (int i = 0; i < n; i++) cur[i] = (byte)(cur[i] + prev[i]); return true;
                case 3:
                    for (int i = 0; i < n; i++)
                    {
                        int left = i >= bpp ? cur[i - bpp] : 0;
                        cur[i] = (byte)(cur[i] + ((left + prev[i]) >> 1));
                    }
                    return true;
                case 4:
                    for (int i = 0; i < n; i++)
                    {
                        int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                        int pp = a + b - c, pa = System.Math.Abs(pp - a), pb = System.Math.Abs(pp - b), pc = System.Math.Abs(pp - c);
                        int pred = pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
                        cur[i] = (byte)(cur[i] + pred);
                    }
                    return true;
                default: return false;
            }
        }

        private static int ReadSample(byte[] row, int bitOffset, int bitDepth)
        {
            if (bitDepth == 8) return row[bitOffset >> 3];
            if (bitDepth == 16) return (row[bitOffset >> 3] << 8) | row[(bitOffset >> 3) + 1];
            int b = row[bitOffset >> 3];
            int shift = 8 - bitDepth - (bitOffset & 7);
            return (b >> shift) & ((1 << bitDepth) - 1);
        }

        private static Color ToColor(int colorType, int[] s, int maxValue, byte[] palette, byte[] trns)
        {
            float m = maxValue;
            switch (colorType)
            {
                case 0:
                {
                    float v = s[0] / m;
                    bool transparent = trns != null && trns.Length >= 2 && ((trns[0] << 8) | trns[1]) == s[0];
                    return new Color(v, v, v, transparent ? 0f : 1f);
                }
                case 2:
                {
                    bool transparent = trns != null && trns.Length >= 6
                        && ((trns[0] << 8) | trns[1]) == s[0] && ((trns[2] << 8) | trns[3]) == s[1] && ((trns[4] << 8) | trns[5]) == s[2];
                    return new Color(s[0] / m, s[1] / m, s[2] / m, transparent ? 0f : 1f);
                }
                case 3:
                {
                    int i = s[0];
                    if (i * 3 + 2 >= palette.Length) return new Color(0f, 0f, 0f, 1f);
                    byte alpha = trns != null && i < trns.Length ? trns[i] : (byte)255;
                    return new Color32(palette[i * 3], palette[i * 3 + 1], palette[i * 3 + 2], alpha);
                }
                case 4: return new Color(s[0] / m, s[0] / m, s[0] / m, s[1] / m);
                default: return new Color(s[0] / m, s[1] / m, s[2] / m, s[3] / m);
            }
        }
    }
}
