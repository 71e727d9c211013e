// Engine stand-in: UnityEngine.Texture, Texture2D (real pixel storage and a real PNG encoder),
// RenderTexture, Cubemap and Sprite. Nothing renders: ReadPixels reads a blank (black) screen.
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, ARGB1555 = 6, Default = 7, ARGBFloat = 11 }
    public enum FilterMode { Point = 0, Bilinear = 1 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture : Object
    {
        internal Texture() { }
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public virtual TextureDimension dimension { get; set; } = TextureDimension.Tex2D;
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public sealed class Texture2D : Texture
    {
        Color[] m_Pixels;

        internal Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain is ignored here and no mipmap levels are kept, unlike Unity, where true gives
        /// the texture a full mip chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            base.width = width;
            base.height = height;
            this.format = format;
            m_Pixels = new Color[width * height];
        }

        internal override void OnCloned(Object original) { m_Pixels = (Color[])m_Pixels.Clone(); }

        public TextureFormat format { get; private set; }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Mathf.Clamp(x, 0, width - 1);
                y = Mathf.Clamp(y, 0, height - 1);
            }
            else
            {
                x = ((x % width) + width) % width;
                y = ((y % height) + height) % height;
            }
            return y * width + x;
        }

        public void SetPixel(int x, int y, Color color) { if (m_Pixels.Length > 0) m_Pixels[Index(x, y)] = color; }

        /// <summary>Reads the active render target (or the screen) into the texture: nothing is
        /// drawn here, so the read pixels are black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int w = (int)source.width, h = (int)source.height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int px = destX + x, py = destY + y;
                    if (px >= 0 && px < width && py >= 0 && py < height) m_Pixels[py * width + px] = Color.black;
                }
        }

        /// <summary>The pixels as a PNG file: 8-bit RGBA (RGB for RGB24), top row first.</summary>
        public byte[] EncodeToPNG()
        {
            bool alpha = format != TextureFormat.RGB24;
            int channels = alpha ? 4 : 3;
            var raw = new byte[(width * channels + 1) * height];
            int o = 0;
            for (int y = height - 1; y >= 0; y--)
            {
                raw[o++] = 0;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = m_Pixels[y * width + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b;
                    if (alpha) raw[o++] = c.a;
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            BigEndian(header, 0, (uint)width);
            BigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = (byte)(alpha ? 6 : 2);
            Chunk(png, "IHDR", header);
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var b = new byte[12 + data.Length];
            BigEndian(b, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
            Array.Copy(data, 0, b, 8, data.Length);
            BigEndian(b, 8 + data.Length, Crc32(b, 4, 4 + data.Length));
            s.Write(b, 0, b.Length);
        }

        static uint[] s_CrcTable;
        static uint Crc32(byte[] b, int start, int count)
        {
            if (s_CrcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                s_CrcTable = t;
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = start; i < start + count; i++) crc = s_CrcTable[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }
    }

    public class RenderTexture : Texture
    {
        internal RenderTexture() : this(256, 256, 0) { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            base.width = width;
            base.height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool isPowerOfTwo { get; set; }
        public bool isCubemap { get { return dimension == TextureDimension.Cube; } set { dimension = value ? TextureDimension.Cube : TextureDimension.Tex2D; } }

        /// <summary>
        /// Create and Release do nothing in this stub; in Unity, Create makes the hardware render
        /// texture and Release frees it.
        /// </summary>
        public bool Create() { return true; }
        public void Release() { }

        /// <summary>
        /// Each call here makes a new texture, and ReleaseTemporary only calls Release; Unity
        /// instead keeps a pool and may hand back a texture released earlier.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            var rt = new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
            rt.Create();
            return rt;
        }
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) temp.Release(); }
    }

    public sealed class Cubemap : Texture
    {
        internal Cubemap() : this(1, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// As in Texture2D, mipChain is ignored and no mip levels exist.
        /// </summary>
        public Cubemap(int width, TextureFormat format, bool mipChain)
        {
            base.width = width;
            base.height = width;
            this.format = format;
        }
        public TextureFormat format { get; private set; }
        public override TextureDimension dimension { get { return TextureDimension.Cube; } set { } }
    }

    public sealed class Sprite : Object
    {
        internal Sprite() { }
    }
}
