/*
 * Checks DynamicAssetData as a sprite sheet: named rects that are filtered by name, replaced,
 * indexed and removed, and Sprites cut from a texture by name or by SpriteInfo and cached by name.
 */
using UnityEngine;
using Xunit;

public class DynamicAssetDataTests
{
    private static DynamicAssetData Sheet()
    {
        var data = ScriptableObject.CreateInstance<DynamicAssetData>();
        data.Add("UI_Btn_Close", new Rect(0, 0, 8, 8), "guid");
        data.Add("ui_btn_open", new Rect(8, 0, 8, 8));
        data.Add("btn", new Rect(0, 8, 8, 8));
        return data;
    }

    [Fact]
    public void TheSheetIsEditedAndFilteredByName()
    {
        var data = Sheet();
        // An empty filter gives the list itself, not a copy.
        Assert.Same(data.sprites, data.GetListOfSprites(""));
        // One word matches only the equal name, ignoring case; two words match the names holding
        // both.
        Assert.Equal(new[] { "btn" }, data.GetListOfSprites("BTN").ConvertAll(s => s.name));
        Assert.Equal(new[] { "UI_Btn_Close", "ui_btn_open" }, data.GetListOfSprites("btn ui").ConvertAll(s => s.name));

        // An existing name keeps its place, the count and its first guid; only the rect changes.
        data.Add("UI_Btn_Close", new Rect(1, 2, 3, 4), "other");
        Assert.Equal(3, data.Count);
        Assert.Equal(new Rect(1, 2, 3, 4), data.RectAt(0).rect);
        Assert.Equal("guid", data.RectAt(0).textureGUID);
        // Out-of-range indexes give null.
        Assert.Null(data.RectAt(3));
        Assert.Null(data.RectAt(-1));

        data.Remove(data.RectAt(0));
        Assert.Equal("ui_btn_open", data.RectAt(0).name);
    }

    [Fact]
    public void SpritesAreCutByNameOrSpriteInfoAndCachedByName()
    {
        var data = Sheet();
        data.RectAt(2).border = new Vector4(1, 1, 1, 1);
        var texture = new Texture2D(16, 16, TextureFormat.RGBA32, false);

        var sprite = data.GetSprite("btn", texture);
        Assert.Equal(new Rect(0, 8, 8, 8), sprite.rect);
        Assert.Equal(100, sprite.pixelsPerUnit);
        Assert.Equal(new Vector4(1, 1, 1, 1), sprite.border);
        // Asked again by SpriteInfo, the cached Sprite comes back.
        Assert.Same(sprite, data.GetSprite(data.RectAt(2), texture));
        Assert.Null(data.GetSprite("none", texture));

        var info = new SpriteInfo { name = "extra", rect = new Rect(4, 4, 4, 4) };
        var extra = data.GetSprite(info, texture);
        // A SpriteInfo outside the list gets the sprite and makes it findable by name.
        Assert.Same(extra, info.sprite);
        Assert.Same(extra, data.GetSprite("extra", texture));
    }
}
