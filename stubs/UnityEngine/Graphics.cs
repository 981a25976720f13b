// Stand-in for Unity's textures, materials and renderers (UnityEngine): real pixels, no GPU.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BigGustave;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32, ARGB32 }
    public enum RenderTextureFormat { ARGB32 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        /// <summary>Rows bottom first, as in Unity.</summary>
        internal Color32[] _pixels = new Color32[0];
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
        public int anisoLevel;

        protected void Resize(int w, int h)
        {
            width = w;
            height = h;
            _pixels = new Color32[w * h];
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) => Resize(width, height);
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) => Resize(width, height);

        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();
        public void SetPixels32(Color32[] pixels) => _pixels = (Color32[])pixels.Clone();
        /// <summary>
        /// Empty: pixels take effect as soon as they are set, whereas Unity needs Apply to upload
        /// them to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>Reads a rectangle of RenderTexture.active into this texture.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    _pixels[(destY + y) * width + destX + x] = from._pixels[((int)source.y + y) * from.width + (int)source.x + x];
        }

        public byte[] EncodeToPNG()
        {
            var png = PngBuilder.Create(width, height, true);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var c = _pixels[(height - 1 - y) * width + x];
                    png.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, y);
                }
            using (var stream = new MemoryStream())
            {
                png.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads PNG only and returns true once done, whereas Unity also loads JPG and returns
        /// false for data it cannot decode.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            var png = Png.Open(data);
            Resize(png.Width, png.Height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var p = png.GetPixel(x, y);
                    _pixels[(height - 1 - y) * width + x] = new Color32(p.R, p.G, p.B, p.A);
                }
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format,
            RenderTextureReadWrite readWrite)
        {
            var rt = new RenderTexture();
            rt.Resize(width, height);
            return rt;
        }

        /// <summary>
        /// Empty, and GetTemporary always makes a new texture, unlike Unity, which reuses released
        /// temporaries from a pool.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        /// <summary>Copies the source's pixels into the target, scaled to its size.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            // Copies the nearest source pixel and leaves RenderTexture.active unchanged, whereas
            // Unity samples with the source's filter mode and makes dest the active target.
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest._pixels[y * dest.width + x] = source._pixels[y * source.height / dest.height * source.width + x * source.width / dest.width];
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        public Material(string name) => this.name = name;

        public Material(Material source) : this(source.name)
        {
            foreach (var pair in source._textures) _textures[pair.Key] = pair.Value;
        }

        public Texture GetTexture(string property) => _textures.TryGetValue(property, out var t) ? t : null;
        public void SetTexture(string property, Texture texture) => _textures[property] = texture;
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        private Material[] _own;

        /// <summary>The renderer's own material copies, made on first use so shared ones stay untouched.</summary>
        public Material[] materials => _own ?? (_own = sharedMaterials.Select(m => new Material(m)).ToArray());
    }

    public class SkinnedMeshRenderer : Renderer { }

    public class Font : Object { }

    public class TextMesh : Component
    {
        public string text = "";
    }
}
