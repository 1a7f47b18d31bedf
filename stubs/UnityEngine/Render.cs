// Stand-in for the game engine's renderer: textures, sprites, sprite renderers, and the screen
// written as one 256x192 PNG whenever the picture changed.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Pixels row by row, row 0 at the top; Apply makes the changes visible.</summary>
    public class Texture2D : Object
    {
        Color[] pixels;
        internal Color[] shown;

        public int width { get; }
        public int height { get; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
            shown = new Color[width * height];
        }

        /// <summary>
        /// y counts rows from the top here, while Unity's Texture2D counts y from the bottom row.
        /// </summary>
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            Array.Copy(colors, pixels, pixels.Length);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && x < width && y >= 0 && y < height)
                pixels[y * width + x] = color;
        }

        public void Apply()
        {
            Array.Copy(pixels, shown, pixels.Length);
            Engine.changed = true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // Rect and pivot are ignored: the sprite is always the whole texture, drawn from its
            // top-left corner, while Unity uses only the rect's pixels and places the sprite by
            // its pivot.
            return new Sprite { texture = texture };
        }
    }

    public class Renderer : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; Engine.changed = true; }
        }
    }

    /// <summary>
    /// Drawn with its top-left corner at the transform's position, origin at the frame's centre
    /// and y upwards, a texel as localScale pixels; higher sortingOrder draws later.
    /// </summary>
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public int sortingOrder;
    }

    static class ScreenWriter
    {
        const int kWidth = 256;
        const int kHeight = 192;
        static byte[] last;

        internal static byte[] compose()
        {
            var rgb = new byte[kWidth * kHeight * 3];
            foreach (var r in Engine.live<SpriteRenderer>().Where(r => r.enabled && r.sprite != null).OrderBy(r => r.sortingOrder))
            {
                var t = r.sprite.texture;
                var p = r.transform.position;
                var s = r.transform.localScale;
                int left = kWidth / 2 + (int)p.x, top = kHeight / 2 - (int)p.y;
                for (int y = (int)(t.height * s.y) - 1; y >= 0; y--)
                {
                    for (int x = (int)(t.width * s.x) - 1; x >= 0; x--)
                    {
                        int fx = left + x, fy = top + y;
                        if (fx < 0 || fx >= kWidth || fy < 0 || fy >= kHeight)
                            continue;
                        // Alpha is ignored: each drawn texel replaces the pixel below it, while
                        // Unity's default sprite drawing blends by alpha.
                        var c = t.shown[(int)(y / s.y) * t.width + (int)(x / s.x)];
                        int i = (fy * kWidth + fx) * 3;
                        rgb[i] = (byte)(c.r * 255);
                        rgb[i + 1] = (byte)(c.g * 255);
                        rgb[i + 2] = (byte)(c.b * 255);
                    }
                }
            }
            return rgb;
        }

        internal static void write(string path)
        {
            var rgb = compose();
            if (last != null && rgb.AsSpan().SequenceEqual(last))
                return;
            last = rgb;
            var raw = new MemoryStream();
            for (int y = 0; y < kHeight; y++)
            {
                raw.WriteByte(0);
                raw.Write(rgb, y * kWidth * 3, kWidth * 3);
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Fastest, true))
                raw.WriteTo(z);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            chunk(png, "IHDR", new byte[] { 0, 0, 1, 0, 0, 0, 0, 192, 8, 2, 0, 0, 0 });
            chunk(png, "IDAT", packed.ToArray());
            chunk(png, "IEND", new byte[0]);
            File.WriteAllBytes(path + ".tmp", png.ToArray());
            File.Move(path + ".tmp", path, true);
        }

        static void chunk(Stream s, string type, byte[] data)
        {
            var body = new List<byte>(System.Text.Encoding.ASCII.GetBytes(type));
            body.AddRange(data);
            s.Write(bigEndian((uint)data.Length));
            s.Write(body.ToArray());
            s.Write(bigEndian(crc(body)));
        }

        static byte[] bigEndian(uint v)
        {
            return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        }

        static uint crc(List<byte> bytes)
        {
            uint c = 0xffffffff;
            foreach (var b in bytes)
            {
                c ^= b;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1;
            }
            return ~c;
        }
    }
}
