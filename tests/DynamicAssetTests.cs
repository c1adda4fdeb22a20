/*
 * Checks DynamicAsset on each target it fills: RawImage, Image and SpriteRenderer sprites,
 * MeshRenderer material slots, a Spine skeleton's material override and a SetTextureScript's
 * material. Other tests cover its reference counts across path changes, forced reloads, edit mode
 * and destruction, and how SpriteInfo clamps and caches sprites. Each asset is built through
 * Host.Add, so its first load has run when Add returns.
 */
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DynamicAssetTests : Host
{
    /// <summary>The caller's part of the SetTextureScript fallback.</summary>
    private class MaterialHolder : SetTextureScript
    {
        public Material material = new Material();

        /// <summary>
        /// Any index gives this material.
        /// </summary>
        public override Material GetMaterial(int index) => material;
    }

    [Fact]
    public void RawImageShowsTheDecodedTextureAndAChangedPathReleasesTheOldOne()
    {
        var asset = Add<RawImage>(a => a.targetPath = Wide);

        var shown = asset.GetComponent<RawImage>().texture;
        // Wide is 160x80, shown as decoded.
        Assert.Equal((160, 80), (shown.width, shown.height));
        Assert.Same(asset.mainTexture, shown);
        Assert.Equal(1, References(Wide));

        asset.targetPath = Small;
        // A new targetPath is taken up on the next frame; the old texture had only this holder, so
        // it is released to zero and destroyed.
        Engine.RunFrame(0.5f);
        Assert.Equal(32, asset.GetComponent<RawImage>().texture.width);
        Assert.Equal(0, References(Wide));
        Assert.False(shown);
    }

    [Fact]
    public void InEditModeAPathChangeAndOnDestroyLeaveTheCountsAlone()
    {
        // In edit mode neither the path change nor the Destroy releases anything, leaving one
        // reference on each path.
        Application.isPlaying = false;
        var asset = Add<RawImage>(a => a.targetPath = Wide);
        asset.targetPath = Small;
        Engine.RunFrame(0.5f);
        Object.Destroy(asset.gameObject);

        Assert.Equal(1, References(Wide));
        Assert.Equal(1, References(Small));
    }

    [Fact]
    public void AnAssetWithAnEmptyPathLogsItAndKeepsWhatItShowed()
    {
        var asset = Add<RawImage>(a => a.targetPath = Wide);
        var shown = asset.GetComponent<RawImage>().texture;
        asset.assetData = ScriptableObject.CreateInstance<DynamicAssetData>();
        asset.assetData.name = "Empty";
        asset.assetData.path = "";

        // The data's name is logged and the shown texture stays, though targetPath still holds
        // Wide.
        Assert.Contains("Missing Path: Empty", Console(() => asset.LoadTexture()));
        Assert.Same(shown, asset.GetComponent<RawImage>().texture);
    }

    [Fact]
    public void ReloadingAnUnchangedPathKeepsOneReference()
    {
        var asset = Add<RawImage>(a => a.targetPath = Small);
        var texture = asset.mainTexture;
        for (int frame = 0; frame < 10; frame++)
        {
            Engine.RunFrame(0.5f);
        }
        // After five seconds of frames, a forced reload of the same path still holds one
        // reference, which one Destroy drops to zero.
        asset.LoadTexture(true);
        Assert.Equal(1, References(Small));

        Object.Destroy(asset.gameObject);
        Assert.Equal(0, References(Small));
        Assert.False(texture);
    }

    [Fact]
    public void ImageAndSpriteRendererShowASpriteCutByTheirSpriteInfo()
    {
        var info = new SpriteInfo { name = "part", rect = new Rect(8, 8, 24, 16), pivot = new Vector2(0, 1), border = new Vector4(1, 2, 3, 4) };
        var image = Add<Image>(a =>
        {
            a.assetData = ScriptableObject.CreateInstance<DynamicAssetData>();
            a.assetData.path = Wide;
            a.spriteInfo = info;
        });
        var sprite = image.GetComponent<Image>().sprite;
        Assert.Same(image.mainTexture, sprite.texture);
        Assert.Equal(new Rect(8, 8, 24, 16), sprite.rect);
        // The pivot (0, 1) is a fraction of the rect: 0 x 24 and 1 x 16 give (0, 16) pixels.
        Assert.Equal(new Vector2(0, 16), sprite.pivot);
        Assert.Equal(new Vector4(1, 2, 3, 4), sprite.border);

        // Without force the sprite is kept; with force it is cut anew.
        image.LoadTexture();
        Assert.Same(sprite, image.GetComponent<Image>().sprite);
        image.LoadTexture(true);
        Assert.NotSame(sprite, image.GetComponent<Image>().sprite);
        image.assetData.path = Small;
        image.LoadTexture();
        // After a path change the sprite is cut from the new texture.
        Assert.Same(image.mainTexture, image.GetComponent<Image>().sprite.texture);

        var whole = Add<SpriteRenderer>(a =>
        {
            a.targetPath = Wide;
            a.spriteInfo = new SpriteInfo();
        });
        // An empty SpriteInfo cuts the whole 160x80 texture.
        Assert.Equal(new Rect(0, 0, 160, 80), whole.GetComponent<SpriteRenderer>().sprite.rect);
    }

    [Fact]
    public void ASpriteRectIsClampedToTheTextureAndRebuiltWhenDirty()
    {
        var texture = Manager.GetTexture(Wide, false);
        var info = new SpriteInfo { rect = new Rect(-4, 70, 20, 20) };
        var sprite = info.CreateSprite(texture);
        // Clamped to 160x80: x -4 becomes 0 and width 20 - 4 = 16; y 70 leaves 80 - 70 = 10 of
        // height.
        Assert.Equal(new Rect(0, 70, 16, 10), sprite.rect);

        info.rect = new Rect(150, 0, 20, 10);
        // A changed rect alone returns the cached sprite; isDirty makes it cut again, with width
        // 160 - 150 = 10.
        Assert.Same(sprite, info.CreateSprite(texture));
        info.isDirty = true;
        Assert.Equal(new Rect(150, 0, 10, 10), info.CreateSprite(texture).rect);
    }

    [Fact]
    public void ASpriteTargetWithNoSpriteInfoLogsIt()
    {
        // A sprite target with no SpriteInfo is logged.
        Assert.Contains("Not sprite info set for this.", Console(() => Add<SpriteRenderer>(a => a.targetPath = Wide)));
    }

    [Fact]
    public void MeshRendererGetsTheTextureOnItsSharedMaterial()
    {
        var materials = new[] { new Material(), new Material() };
        var asset = Add<MeshRenderer>(a =>
        {
            a.targetPath = Wide;
            a.materialIndex = 1;
            a.nameId = "_Detail";
            a.GetComponent<MeshRenderer>().sharedMaterials = materials;
        });

        // Only slot 1 gets the texture, under _Detail.
        Assert.Same(asset.mainTexture, materials[1].GetTexture("_Detail"));
        Assert.Null(materials[0].GetTexture("_Detail"));
    }

    [Fact]
    public void SpineSkeletonGetsACopyOfItsAtlasMaterialAsOverride()
    {
        var atlasMaterial = new Material { name = "Atlas" };
        var original = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        atlasMaterial.mainTexture = original;
        SkeletonRenderer skeleton = null;
        var asset = Add<MeshRenderer>(a =>
        {
            a.targetPath = Wide;
            // The renderer holds a "(Clone)" of the atlas material.
            a.GetComponent<MeshRenderer>().sharedMaterials = new[] { Object.Instantiate(atlasMaterial) };
            var atlas = ScriptableObject.CreateInstance<AtlasAsset>();
            // The atlas material is second, so the override must come from the material the
            // renderer's clone was made of, not from the first one.
            atlas.materials = new[] { new Material { name = "Other" }, atlasMaterial };
            skeleton = a.gameObject.AddComponent<SkeletonRenderer>();
            skeleton.SkeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            skeleton.SkeletonDataAsset.atlasAssets = new[] { atlas };
        });

        var copy = Assert.Single(skeleton.CustomMaterialOverride, e => e.Key == atlasMaterial).Value;
        Assert.Same(asset.mainTexture, copy.mainTexture);
        // The override is a copy: the atlas material keeps its own texture.
        Assert.Same(original, atlasMaterial.mainTexture);

        asset.LoadTexture();
        // A reload swaps in a fresh copy, destroys the old one and leaves one entry.
        Assert.NotSame(copy, Assert.Single(skeleton.CustomMaterialOverride).Value);
        Assert.False(copy);

        var missing = Add<MeshRenderer>(a =>
        {
            a.targetPath = Wide;
            // One null slot: the load logs that index 0 has no material.
            a.GetComponent<MeshRenderer>().sharedMaterials = new Material[1];
            a.gameObject.AddComponent<SkeletonRenderer>();
        });
        Assert.Contains("material with index 0 could not be found.", Console(() => missing.LoadTexture()));
    }

    [Fact]
    public void ASetTextureScriptSuppliesTheMaterial()
    {
        var asset = Add<MaterialHolder>(a => a.targetPath = Wide);
        var holder = asset.GetComponent<MaterialHolder>();
        Assert.Same(asset.mainTexture, holder.material.mainTexture);

        var other = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        holder.SetTexture(other, 0);
        // SetTexture with index 0 writes _MainTex on the held material.
        Assert.Same(other, holder.material.GetTexture("_MainTex"));
    }
}
