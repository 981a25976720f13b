using System.Collections.Generic;
using UnityEngine;

namespace ValheimMannequins
{
    /// <summary>
    /// Iris-tinted copies of the body textures. The eye pixels of each
    /// character model lie in a patch (u 112-128, v 16-28 of a 256px atlas).
    /// Within that patch every pixel whose blue clearly exceeds its red is
    /// blended toward the picked colour scaled by the pixel's blue, weighted
    /// by how far blue exceeds red. Results are cached per model and eye tone.
    /// </summary>
    internal static class EyeTextures
    {
        private static readonly Dictionary<int, Texture2D> Cache = new Dictionary<int, Texture2D>();

        // eye-iris texel band (of the 256px body atlas)
        private const int X0 = 112, X1 = 128, Y0 = 16, Y1 = 28;

        public static Texture Get(int eye, int model, Texture source)
        {
            // The key stays unique only while eye is within 0-99; model 2 with eye 5 gives 205.
            int key = model * 100 + eye;
            Texture2D cached;
            // A destroyed Unity texture compares equal to null, so a stale entry is rebuilt
            // instead of returned.
            if (Cache.TryGetValue(key, out cached) && cached != null)
                return cached;

            Texture2D tinted = Build(source, Mannequin.EyeTones[eye].Color);
            // A missing source comes back as-is and is not cached, so a later call tries again.
            if (tinted == null)
                return source;
            Cache[key] = tinted;
            return tinted;
        }

        private static Texture2D Build(Texture source, Color target)
        {
            if (source == null)
                return null;

            int w = source.width, h = source.height;
            RenderTexture rt = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
            RenderTexture prev = RenderTexture.active;
            Color32[] px;
            try
            {
                Graphics.Blit(source, rt);
                // ReadPixels copies from the active render target, so it must be set first; the
                // finally restores the previous one.
                RenderTexture.active = rt;
                Texture2D read = new Texture2D(w, h, TextureFormat.RGBA32, false);
                read.ReadPixels(new Rect(0f, 0f, w, h), 0, 0);
                px = read.GetPixels32();
                Object.Destroy(read);
            }
            finally
            {
                RenderTexture.active = prev;
                RenderTexture.ReleaseTemporary(rt);
            }

            // scale the 256px authoring band to the actual atlas size
            float sx = w / 256f, sy = h / 256f;
            // Floor and ceil keep the scaled band whole; at 1024px x runs 448-512.
            int x0 = Mathf.FloorToInt(X0 * sx), x1 = Mathf.CeilToInt(X1 * sx);
            int y0 = Mathf.FloorToInt(Y0 * sy), y1 = Mathf.CeilToInt(Y1 * sy);
            Color32 tint = target;

            for (int y = y0; y < y1; y++)
            {
                int row = h - 1 - y; // patch rows run bottom-up in the blit
                for (int x = x0; x < x1; x++)
                {
                    int i = row * w + x;
                    Color32 c = px[i];
                    if (c.b <= c.r + 10)
                        continue; // not a blue-dominant iris pixel
                    // A blue-red gap of 142 or more gives full weight; b 200, r 100 gives about
                    // 0.70.
                    float t = Mathf.Clamp01((c.b - c.r) / (255f - 113f)); // iris weight
                    float shade = c.b / 255f;
                    px[i] = new Color32(
                        (byte)Mathf.Lerp(c.r, tint.r * shade, t),
                        (byte)Mathf.Lerp(c.g, tint.g * shade, t),
                        (byte)Mathf.Lerp(c.b, tint.b * shade, t),
                        c.a);
                }
            }

            Texture2D tinted = new Texture2D(w, h, TextureFormat.RGBA32, true);
            tinted.SetPixels32(px);
            tinted.wrapMode = source.wrapMode;
            tinted.filterMode = source.filterMode;
            tinted.anisoLevel = source.anisoLevel;
            // Builds mipmaps and then drops the CPU-side copy, so these pixels cannot be read
            // back.
            tinted.Apply(true, true);
            tinted.name = "PM_Eyes";
            return tinted;
        }
    }
}
