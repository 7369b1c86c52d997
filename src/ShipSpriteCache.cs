using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The ships' large sprites ("ShipGraphics/&lt;name&gt;") and their normal maps, loaded from Resources once and shared by
/// every screen that shows them.
/// </summary>
public static class ShipSpriteCache
{
    private const string ShipGraphicsPath = "ShipGraphics/";
    private const string NormalMapSuffix = "_Normal";
    private const string NormalMapProperty = "_BumpMap";

    private static readonly Dictionary<string, Sprite> s_sprites = new Dictionary<string, Sprite>();
    private static readonly Dictionary<string, Texture2D> s_normals = new Dictionary<string, Texture2D>();

    /// <summary>
    /// The sprite at the Resources path; it is also put on the renderer or image given.
    /// </summary>
    public static Sprite Load(string path, SpriteRenderer renderer = null, Image image = null)
    {
        Sprite sprite;
        if (!s_sprites.TryGetValue(path, out sprite) || sprite == null)
        {
            sprite = Resources.Load<Sprite>(path);
            s_sprites[path] = sprite;
        }

        if (renderer != null)
            renderer.sprite = sprite;
        if (image != null)
            image.sprite = sprite;
        return sprite;
    }

    /// <summary>
    /// The normal map that lights the sprite at the path; it is also set on the renderer's material.
    /// </summary>
    public static Texture2D LoadNormal(string path, SpriteRenderer renderer = null)
    {
        Texture2D normal;
        if (!s_normals.TryGetValue(path, out normal) || normal == null)
        {
            normal = Resources.Load<Texture2D>(path + NormalMapSuffix);
            s_normals[path] = normal;
        }

        if (renderer != null && renderer.material != null)
            renderer.material.SetTexture(NormalMapProperty, normal);
        return normal;
    }

    /// <summary>
    /// Shows the ship of a blueprint id in a UI image.
    /// </summary>
    public static void LoadToImage(string shipId, Image image)
    {
        Load(ShipGraphicsPath + shipId, null, image);
    }

    /// <summary>
    /// Forgets a sprite so the next Load reads it again.
    /// </summary>
    public static void UnloadSprite(Sprite sprite)
    {
        if (sprite == null)
            return;

        var paths = new List<string>();
        foreach (var pair in s_sprites)
            if (pair.Value == sprite)
                paths.Add(pair.Key);
        foreach (var path in paths)
            s_sprites.Remove(path);
        Resources.UnloadAsset(sprite);
    }
}
