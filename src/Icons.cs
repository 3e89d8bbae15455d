using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace PririTec
{
    //The stat icons are PNGs embedded in the assembly. Each is loaded once; a missing one is
    //remembered as null so it is only warned about once.
    internal static class Icons
    {
        private static readonly Dictionary<string, Sprite> Loaded = new Dictionary<string, Sprite>();

        public static Sprite Get(string name)
        {
            // A null or empty name returns null without a lookup or a warning.
            if (string.IsNullOrEmpty(name)) return null;
            if (Loaded.TryGetValue(name, out var sprite)) return sprite;

            // The manifest name must match exactly, so "hp" needs the resource
            // PririTec.Icons.hp.png.
            using (var stream = typeof(Icons).Assembly.GetManifestResourceStream("PririTec.Icons." + name + ".png"))
            {
                if (stream == null)
                {
                    PririTec.Log.LogWarning("Missing icon " + name);
                    Loaded[name] = null;
                    return null;
                }

                var bytes = new MemoryStream();
                stream.CopyTo(bytes);
                // 2x2 is only a placeholder size. LoadImage resizes the texture to the PNG.
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false) { filterMode = FilterMode.Bilinear };
                texture.LoadImage(bytes.ToArray());
                // Pivot at the centre, 100 pixels per unit.
                sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height),
                    new Vector2(0.5f, 0.5f), 100f);
                Loaded[name] = sprite;
                return sprite;
            }
        }
    }
}
