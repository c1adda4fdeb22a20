// The start: plays the engine's part with the stand-ins in stubs/. It builds a small scene as a
// scene file would hold it, runs frames, prints what each target shows and destroys the scene.
using System;
using System.Collections.Generic;
using System.Linq;
using AssetBundleBrowser.AssetBundlePacker;
using Spine.Unity;
using TORVILOR;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>The caller's part of the SetTextureScript fallback: it holds one material.</summary>
    private class MaterialHolder : SetTextureScript
    {
        public Material material = new Material { name = "Holder" };

        /// <summary>
        /// Any index gives this one material.
        /// </summary>
        public override Material GetMaterial(int index) => material;
    }

    public static void Main(string[] args)
    {
        // Every child reads args[0]; args[1] is optional.
        if (args.Length == 0)
        {
            Console.WriteLine("usage: dotnet run --project example -- <image> [<image>]");
            return;
        }
        // Play mode, where, as the tests show, a changed path or a destroyed asset releases its
        // texture reference.
        Application.isPlaying = true;
        // Instance builds the manager on a root GameObject of its own, outside Scene, so it
        // survives the Destroy at the end; logDetails makes the frames print its status.
        MonoSingleton<DynamicAssetManager>.Instance.logDetails = true;

        var root = new GameObject("Scene");
        var assets = new List<DynamicAsset>();
        // Each child starts with autoLoad and args[0] as its path; setUp adds the target component
        // and may override both before activation loads.
        DynamicAsset Child(string name, Action<GameObject, DynamicAsset> setUp)
        {
            // Inactive while its fields are set, so that Awake sees them.
            var go = new GameObject(name);
            go.transform.parent = root.transform;
            go.SetActive(false);
            var asset = go.AddComponent<DynamicAsset>();
            asset.autoLoad = true;
            asset.targetPath = args[0];
            setUp(go, asset);
            go.SetActive(true);
            assets.Add(asset);
            return asset;
        }

        var rawImage = Child("RawImage", (go, asset) => go.AddComponent<RawImage>());
        Child("Image", (go, asset) =>
        {
            go.AddComponent<Image>();
            // With targetPath cleared, the path comes only from assetData.
            asset.targetPath = null;
            asset.assetData = ScriptableObject.CreateInstance<DynamicAssetData>();
            asset.assetData.path = args[0];
            // The tests show rects are clamped to the texture: on a 16x16 image this 24x16 cut at
            // (8, 8) becomes (8, 8, 8, 8).
            asset.spriteInfo = new SpriteInfo { name = "part", rect = new Rect(8, 8, 24, 16) };
        });
        Child("SpriteRenderer", (go, asset) =>
        {
            go.AddComponent<SpriteRenderer>();
            // An empty rect cuts the whole texture, as the tests show.
            asset.spriteInfo = new SpriteInfo { name = "whole" };
        });
        Child("MeshRenderer", (go, asset) => go.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material { name = "Mesh" } });
        Child("Spine", (go, asset) =>
        {
            var material = new Material { name = "SpineAtlas" };
            // The renderer holds the atlas material itself, the key the override gets.
            go.AddComponent<MeshRenderer>().sharedMaterials = new[] { material };
            var atlas = ScriptableObject.CreateInstance<AtlasAsset>();
            atlas.materials = new[] { material };
            var skeletonData = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            skeletonData.atlasAssets = new[] { atlas };
            go.AddComponent<SkeletonRenderer>().SkeletonDataAsset = skeletonData;
        });
        Child("SetTextureScript", (go, asset) => go.AddComponent<MaterialHolder>());

        for (int frame = 0; frame < 6; frame++)
        {
            // Loading already ran on activation; these three seconds only drive the timed status
            // log.
            Engine.RunFrame(0.5f);
        }

        foreach (var asset in assets)
        {
            // Each line starts with the hierarchy path, such as Scene/RawImage.
            Console.WriteLine(asset.gameObject.GetHierarchyPath() + ": " + Shows(asset));
        }

        if (args.Length > 1)
        {
            // Taken up on the next frame, which releases the RawImage's reference on the args[0]
            // image, as the tests show for a changed path.
            rawImage.targetPath = args[1];
            Engine.RunFrame(0.5f);
            Console.WriteLine(rawImage.gameObject.GetHierarchyPath() + ": " + Shows(rawImage));
            Console.WriteLine(MonoSingleton<DynamicAssetManager>.Instance.LogStatusInfo());
        }

        // In play mode each child's reference is released, so the last status shows what outlives
        // the scene.
        UnityEngine.Object.Destroy(root);
        Console.WriteLine(MonoSingleton<DynamicAssetManager>.Instance.LogStatusInfo());
    }

    private static string Shows(DynamicAsset asset)
    {
        var skeleton = asset.GetComponent<SkeletonRenderer>();
        switch (asset.target)
        {
            case RawImage rawImage:
                return Shows(rawImage.texture);
            case Image image:
                return Shows(image.sprite);
            case SpriteRenderer spriteRenderer:
                return Shows(spriteRenderer.sprite);
            // Before the plain MeshRenderer case, or the Spine child would print its shared
            // material, not the override.
            case MeshRenderer _ when skeleton:
                // An empty dictionary gives null and so no texture.
                return "override " + Shows(skeleton.CustomMaterialOverride.Values.FirstOrDefault()?.mainTexture);
            case MeshRenderer meshRenderer:
                return Shows(meshRenderer.sharedMaterials[asset.materialIndex].GetTexture(asset.nameId));
            case Material material:
                return Shows(material.GetTexture(asset.nameId));
        }
        return "nothing";
    }

    private static string Shows(Texture texture)
    {
        // False for null and for a destroyed texture.
        return texture ? $"texture {texture.name} {texture.width}x{texture.height}" : "no texture";
    }

    private static string Shows(Sprite sprite)
    {
        return sprite ? $"sprite {sprite.name} rect ({sprite.rect.x}, {sprite.rect.y}, {sprite.rect.width}, {sprite.rect.height}) of {Shows(sprite.texture)}" : "no sprite";
    }
}
