// Stand-in for Unity's textures and sprites: real sizes, PNG/JPEG through System.Drawing, raw data kept as bytes.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public int mipmapCount { get; internal set; } = 1;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        internal static int MipCount(int w, int h, bool mipChain)
        {
            return mipChain ? (int)Math.Floor(Math.Log(Math.Max(Math.Max(w, h), 1), 2)) + 1 : 1;
        }
    }

    public class Texture2D : Texture
    {
        TextureFormat format;
        bool mipChain;
        byte[] raw;
        byte[] encoded;
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.mipChain = mipChain;
            Resize(width, height, textureFormat);
        }

        void Resize(int w, int h, TextureFormat f)
        {
            width = w;
            height = h;
            format = f;
            mipmapCount = MipCount(w, h, mipChain);
            raw = null;
            encoded = null;
            pixels = null;
        }

        // Bytes of the whole mip chain in this format (4x4 blocks for DXT).
        int RawSize()
        {
            int total = 0;
            for (int i = 0; i < mipmapCount; i++)
            {
                int w = Math.Max(1, width >> i), h = Math.Max(1, height >> i);
                switch (format)
                {
                    case TextureFormat.DXT1: total += ((w + 3) / 4) * ((h + 3) / 4) * 8; break;
                    case TextureFormat.DXT5: total += ((w + 3) / 4) * ((h + 3) / 4) * 16; break;
                    case TextureFormat.R16: total += w * h * 2; break;
                    case TextureFormat.RGB24: total += w * h * 3; break;
                    default: total += w * h * 4; break;
                }
            }
            return total;
        }

        /// <summary>
        /// Does nothing here, whereas Unity's Apply uploads the CPU copy of the pixels to the GPU.
        /// Here GetPixel reads the same array that SetPixel writes, so a change shows at once.
        /// </summary>
        public void Apply()
        {
        }

        public void LoadRawTextureData(byte[] data)
        {
            int size = RawSize();
            if (data.Length < size)
            {
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            }
            // The raw bytes are kept apart from the pixels, so GetPixel, GetPixels and EncodeToPNG
            // never see them. In Unity, loaded raw data becomes the texture's pixels.
            raw = new byte[size];
            Array.Copy(data, raw, size);
        }

        // A view on the texture's own bytes: CopyFrom writes into the texture.
        public NativeArray<T> GetRawTextureData<T>() where T : struct
        {
            if (raw == null)
            {
                raw = new byte[RawSize()];
            }
            // Only T = byte works here, because the byte array is cast. Unity reinterprets the
            // bytes for any struct type.
            return new NativeArray<T>((T[])(object)raw);
        }

        Color[] Pixels()
        {
            if (pixels == null)
            {
                pixels = encoded != null ? ImageConversion.Decode(encoded, out _, out _) : new Color[width * height];
            }
            return pixels;
        }

        public Color GetPixel(int x, int y)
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
            return Pixels()[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                Pixels()[y * width + x] = color;
            }
        }

        public Color[] GetPixels() => (Color[])Pixels().Clone();

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != width * height)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            Array.Copy(colors, Pixels(), colors.Length);
        }

        internal bool Load(byte[] data)
        {
            try
            {
                ImageConversion.Decode(data, out int w, out int h, false);
                bool jpeg = data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8;
                Resize(w, h, jpeg ? TextureFormat.RGB24 : TextureFormat.RGBA32);
                encoded = data;
                return true;
            }
            catch (Exception)
            {
                // Unity leaves an 8x8 placeholder in a texture that could not be decoded.
                Resize(8, 8, TextureFormat.RGBA32);
                return false;
            }
        }

        internal byte[] Png()
        {
            Color[] px = Pixels();
            using (var bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                BitmapData bd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                byte[] row = new byte[width * 4];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Color c = px[(height - 1 - y) * width + x];
                        row[x * 4] = ImageConversion.ToByte(c.b);
                        row[x * 4 + 1] = ImageConversion.ToByte(c.g);
                        row[x * 4 + 2] = ImageConversion.ToByte(c.r);
                        row[x * 4 + 3] = ImageConversion.ToByte(c.a);
                    }
                    Marshal.Copy(row, 0, bd.Scan0 + y * bd.Stride, row.Length);
                }
                bmp.UnlockBits(bd);
                using (var ms = new MemoryStream())
                {
                    bmp.Save(ms, ImageFormat.Png);
                    return ms.ToArray();
                }
            }
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.Load(data);

        public static byte[] EncodeToPNG(this Texture2D tex) => tex.Png();

        internal static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);

        // Decodes PNG/JPEG into Unity's pixel order: row 0 is the bottom of the image.
        internal static Color[] Decode(byte[] data, out int width, out int height, bool readPixels = true)
        {
            using (var ms = new MemoryStream(data))
            using (var bmp = new Bitmap(ms))
            {
                width = bmp.Width;
                height = bmp.Height;
                if (!readPixels)
                {
                    return null;
                }
                var px = new Color[width * height];
                BitmapData bd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                byte[] row = new byte[width * 4];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(bd.Scan0 + y * bd.Stride, row, 0, row.Length);
                    for (int x = 0; x < width; x++)
                    {
                        px[(height - 1 - y) * width + x] = new Color(row[x * 4 + 2] / 255f, row[x * 4 + 1] / 255f, row[x * 4] / 255f, row[x * 4 + 3] / 255f);
                    }
                }
                bmp.UnlockBits(bd);
                return px;
            }
        }
    }

    public class Texture2DArray : Texture
    {
        /// <summary>
        /// depth and textureFormat are dropped here, while Unity's Texture2DArray keeps them as its
        /// depth and format.
        /// </summary>
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            mipmapCount = MipCount(width, height, mipChain);
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// depth is dropped here, while Unity keeps it as the bit count of the depth buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // rect and pivot are dropped here, while Unity's Sprite keeps them as its rect and
            // pivot.
            return new Sprite { texture = texture };
        }
    }
}

namespace Unity.Collections
{
    public struct NativeArray<T> where T : struct
    {
        readonly T[] array;

        internal NativeArray(T[] array)
        {
            this.array = array;
        }

        public void CopyFrom(T[] source)
        {
            if (source.Length != array.Length)
            {
                throw new ArgumentException("source and destination length must be the same");
            }
            Array.Copy(source, array, source.Length);
        }
    }
}
