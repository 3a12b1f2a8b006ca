// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture and their formats: textures keep their size
// and (Texture2D) real pixels; nothing is drawn headless, so ReadPixels reads the blank (black) screen,
// and EncodeToPNG writes the pixels as a real PNG file image.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public enum RenderTextureFormat { ARGB32 = 0 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The texture format and mipChain are ignored: pixels are kept as Color whatever the
        /// format and no mipmaps exist, unlike Unity, which builds the texture in that format with
        /// a mip chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        // Blank placeholder (Resources.Load of an image): 1x1 like a missing texture.
        private Texture2D() : this(1, 1) { }

        /// <summary>
        /// Coordinates out of range are always clamped here; Unity clamps or repeats them according
        /// to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return _pixels[y * width + x];
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(_pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(colors, j * blockWidth, _pixels, (y + j) * width + x, blockWidth);
        }

        /// <summary>Reads a block of the active render target; nothing is drawn headless, so black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int w = Mathf.Min((int)source.width, width - destX), h = Mathf.Min((int)source.height, height - destY);
            if (w > 0 && h > 0) SetPixels(destX, destY, w, h, new Color[w * h]);
        }

        /// <summary>
        /// Empty, as nothing is uploaded headless; in Unity, Apply copies the changed pixels to the
        /// GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        /// <summary>Takes the size and pixels of a PNG image (8-bit RGB or RGBA, not interlaced; another
        /// PNG gives its size with blank pixels); false for data that is not PNG.</summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            // markNonReadable is ignored here, and JPG data returns false, though Unity's
            // LoadImage also decodes JPG.
            if (data == null || data.Length < 33 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            int w = ReadBigEndian(data, 16), h = ReadBigEndian(data, 20);
            int depth = data[24], colourType = data[25], interlace = data[28];
            var packed = new MemoryStream();
            for (int at = 8; at + 8 <= data.Length;)
            {
                int length = ReadBigEndian(data, at);
                if (Encoding.ASCII.GetString(data, at + 4, 4) == "IDAT") packed.Write(data, at + 8, length);
                at += 12 + length;
            }
            width = w;
            height = h;
            _pixels = new Color[w * h];
            int channels = colourType == 6 ? 4 : colourType == 2 ? 3 : 0;
            if (depth != 8 || channels == 0 || interlace != 0) return true;

            packed.Position = 0;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionMode.Decompress)) z.CopyTo(raw);
            var bytes = raw.ToArray();
            int stride = w * channels;
            var previous = new byte[stride];
            for (int row = 0; row < h; row++)
            {
                int filter = bytes[row * (stride + 1)];
                var line = new byte[stride];
                Array.Copy(bytes, row * (stride + 1) + 1, line, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int left = i >= channels ? line[i - channels] : 0, up = previous[i], upLeft = i >= channels ? previous[i - channels] : 0;
                    int p = left + up - upLeft, pa = Math.Abs(p - left), pb = Math.Abs(p - up), pc = Math.Abs(p - upLeft);
                    int predictor = filter == 1 ? left : filter == 2 ? up : filter == 3 ? (left + up) / 2
                        : filter == 4 ? (pa <= pb && pa <= pc ? left : pb <= pc ? up : upLeft) : 0;
                    line[i] = (byte)(line[i] + predictor);
                }
                for (int x = 0; x < w; x++)
                {
                    int o = x * channels;
                    _pixels[(h - 1 - row) * w + x] = new Color32(line[o], line[o + 1], line[o + 2], channels == 4 ? line[o + 3] : (byte)255);
                }
                previous = line;
            }
            return true;
        }

        /// <summary>PNG image (8-bit RGBA, rows top first) of the pixels.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 c = _pixels[y * width + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) raw.WriteTo(z);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8; // bit depth
            header[9] = 6; // RGBA
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", packed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static int ReadBigEndian(byte[] buffer, int offset)
        {
            return buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3];
        }

        private static void WriteBigEndian(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24); buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8); buffer[offset + 3] = (byte)value;
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var word = new byte[4];
            WriteBigEndian(word, 0, data.Length);
            png.Write(word, 0, 4);
            var body = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
            Array.Copy(data, 0, body, 4, data.Length);
            png.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteBigEndian(word, 0, (int)~crc);
            png.Write(word, 0, 4);
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// A plain property here; in Unity, setting it changes the render target on the GPU.
        /// </summary>
        public static RenderTexture active { get; set; }

        /// <summary>
        /// Depth and format are ignored; only the size is kept.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Nothing to allocate headless; the texture is ready.</summary>
        public bool Create() => true;

        /// <summary>
        /// Empty, since nothing was allocated, unlike Unity's Release, which frees the texture's
        /// hardware resources.
        /// </summary>
        public void Release() { }
    }
}
