/*
 * Stores a texture path and a serialized list of named SpriteInfo rects for it, and builds sprites
 * from those rects on demand. Both GetSprite overloads share a name-keyed cache that is not
 * serialized, so the first texture passed for a name fixes that sprite for later calls.
 * GetListOfSprites, RectAt, Add and Remove search and edit the list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DynamicAssetData : ScriptableObject
{
    [SerializeField] public string path;
    [SerializeField] public List<SpriteInfo> sprites;

    [System.NonSerialized] Dictionary<string, Sprite> mSpriteDict;

    #region Methods

    /// <summary>
    /// A null list counts as zero entries.
    /// </summary>
    public int Count => sprites?.Count ?? 0;

    /// <summary>
    /// An empty match returns the sprites list itself, not a copy; an exact case-insensitive name
    /// match returns only that entry; otherwise every space-separated word must appear in the
    /// lower-cased name, so "btn red" keeps "Btn_Red_Big" but not "Btn_Blue".
    /// </summary>
    public List<SpriteInfo> GetListOfSprites(string match)
    {
        if (string.IsNullOrEmpty(match))  return sprites;

        var rectsFiltered = new List<SpriteInfo>();

        for (int i = 0, imax = sprites.Count; i < imax; i++)
        {
            var rect = sprites[i];
            if (rect == null || string.IsNullOrEmpty(rect.name)) continue;

            if (!string.IsNullOrEmpty(match) && string.Equals(match, rect.name, System.StringComparison.OrdinalIgnoreCase))
            {
                rectsFiltered.Add(rect);
                return rectsFiltered;
            }
        }

        var lowerWords = match.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < lowerWords.Length; i++)
        {
            lowerWords[i] = lowerWords[i].ToLower();
        }

        for (int i = 0, imax = sprites.Count; i < imax; i++)
        {
            var rect = sprites[i];
            if (rect == null || string.IsNullOrEmpty(rect.name)) continue;
            var rectName = rect.name.ToLower();

            int count = 0;
            for (int w = 0; w < lowerWords.Length; w++)
            {
                if (rectName.Contains(lowerWords[w]))
                {
                    count++;
                }
            }
            if (count == lowerWords.Length)
            {
                rectsFiltered.Add(rect);
            }
        }

        return rectsFiltered;
    }

    /// <summary>
    /// A cached sprite is returned as is, so texture is read only on the first request for a name;
    /// an unknown name gives null and caches nothing. Sprites use 100 pixels per unit, extrude 1
    /// and a full-rect mesh.
    /// </summary>
    public Sprite GetSprite(string spriteName, Texture2D texture)
    {
        mSpriteDict ??= new Dictionary<string, Sprite>();
        if (mSpriteDict.ContainsKey(spriteName))
        {
            return mSpriteDict[spriteName];
        }
        var info = sprites.FirstOrDefault(t => t.name == spriteName);
        if (info != null)
        {
            info.sprite = Sprite.Create(texture, info.rect, info.pivot, 100, 1, SpriteMeshType.FullRect, info.border);
            info.sprite.name = spriteName;
            mSpriteDict[spriteName] = info.sprite;
            return info.sprite;
        }
        return null;
    }
    
    
    /// <summary>
    /// Uses the same cache, keyed by spriteInfo.name; the rect is used as stored, without the
    /// clamping that SpriteInfo.CreateSprite applies.
    /// </summary>
    public Sprite GetSprite(SpriteInfo spriteInfo, Texture2D texture)
    {
        mSpriteDict ??= new Dictionary<string, Sprite>();
        if (spriteInfo != null && mSpriteDict.ContainsKey(spriteInfo.name))
        {
            return mSpriteDict[spriteInfo.name];
        }
        if (spriteInfo != null)
        {
            spriteInfo.sprite = Sprite.Create(texture, spriteInfo.rect, spriteInfo.pivot, 100, 1, SpriteMeshType.FullRect, spriteInfo.border);
            spriteInfo.sprite.name = spriteInfo.name;
            mSpriteDict[spriteInfo.name] = spriteInfo.sprite;
            return spriteInfo.sprite;
        }
        return null;
    }

    /// <summary>
    /// Out-of-range indexes, negative ones included, give null.
    /// </summary>
    public SpriteInfo RectAt(int index)
    {
        if (index < sprites.Count && index >= 0)
        {
            return sprites[index];
        }
        return null;
    }

    public void Remove(SpriteInfo selected)
    {
        if (sprites.Contains(selected))
        {
            sprites.Remove(selected);
        }
    }

    /// <summary>
    /// An existing name only has its rect updated; guid is set only when the entry is created.
    /// </summary>
    public void Add(string name, Rect rect = default(Rect), string guid = null)
    {
        sprites ??= new List<SpriteInfo>();

        var sInfo = sprites.FirstOrDefault(t => t.name == name);
        if (sInfo == null)
        {
            sInfo = new SpriteInfo() { name = name, rect = rect, textureGUID = guid };
            sprites.Add(sInfo);
        }
        sInfo.rect = rect;
    }

    #endregion
}

/// <summary>
/// Name, pivot, rect, border and texture GUID are serialized; sprite and isDirty hold runtime
/// state, and isDirty forces a rebuild.
/// </summary>
[System.Serializable]
public class SpriteInfo
{
    [SerializeField]
    public string name;
    [SerializeField]
    public Vector2 pivot = new Vector2(0.5f, 0.5f);
    [SerializeField]
    public Rect rect;
    [SerializeField]
    public Vector4 border;
    [SerializeField]
    public string textureGUID;

    [System.NonSerialized] public string originalName;
    [System.NonSerialized] public SpriteAlignment alignment;
    [System.NonSerialized] public Sprite sprite;
    [System.NonSerialized] public Texture2D texture;
    [System.NonSerialized] public bool isDirty;

    /// <summary>
    /// Returns the cached sprite unless it is dirty, forceReload is set or it was built on another
    /// texture. No texture gives no sprite.
    /// </summary>
    public Sprite CreateSprite(Texture2D texture, bool forceReload = false)
    {
        if (texture == null)
        {
            return null;
        }
        if (sprite != null && sprite.texture == texture && !isDirty && !forceReload)
        {
            return sprite;
        }
        // A zero width or height means the whole texture: an empty rect on a 256x128 texture
        // becomes 256x128.
        Rect spriteRect = rect;
        // Cleared before rebuilding, so the next call can return this sprite from the cache.
        isDirty = false;
        if (spriteRect.width == 0 || spriteRect.height == 0)
        {
            //for sprites copy from folders
            spriteRect.width = texture.width;
            spriteRect.height = texture.height;
        }
        // Each line moves only the edge it sets: a rect at x 200 with width 100 on a 256-wide
        // texture ends at 256, giving width 56.
        spriteRect.xMin = Mathf.Max(0, spriteRect.xMin);
        spriteRect.xMax = Mathf.Min(texture.width, spriteRect.xMax);
        spriteRect.yMin = Mathf.Max(0, spriteRect.yMin);
        spriteRect.yMax = Mathf.Min(texture.height, spriteRect.yMax);
        sprite = Sprite.Create(texture, spriteRect, pivot, 100, 1, SpriteMeshType.FullRect, border);
        sprite.name = name;
        return sprite;
    }
}
