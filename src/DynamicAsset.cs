/*
 * Puts a texture from DynamicAssetManager onto the first display component found on the same
 * GameObject, checked in this order: Image, RawImage, SpriteRenderer, a MeshRenderer material
 * (through a per-skeleton material copy when a Spine SkeletonRenderer is present), then a
 * SetTextureScript material. LoadTexture decides whether a load is needed, LoadImage picks the
 * source path, and it swaps the manager reference when that path changes. In play mode the old
 * path's reference is released before the new one is taken, and OnDestroy gives back the last one.
 * With autoLoad set, Awake and each Update call LoadTexture, and the needLoad test keeps repeats
 * from taking new references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AssetBundleBrowser.AssetBundlePacker;
using TORVILOR;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/// <summary>
/// Usage:
///     Update the material of gameObject based on given dynamic assetPath and object name
/// </summary>
[ExecuteInEditMode]
public class DynamicAsset : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// Shader property that receives the texture on material targets; Image, RawImage and
    /// SpriteRenderer targets ignore it.
    /// </summary>
    [SerializeField] public string nameId = "_MainTex";
    [SerializeField] public DynamicAssetData assetData;
    [SerializeField] public bool autoLoad;
    [SerializeField] public bool textureWriteEnable;
    [SerializeField] public int materialIndex;
    /// <summary>
    /// Rect, pivot and border used to cut sprites for Image and SpriteRenderer targets.
    /// </summary>
    [SerializeField] public SpriteInfo spriteInfo;
    [NonSerialized] public UnityEngine.Object target;
    /// <summary>
    /// currentPath is the path whose manager reference this component holds; targetPath is a direct
    /// path used when assetData is not usable.
    /// </summary>
    [NonSerialized] public string currentPath;
    [NonSerialized] public string targetPath;

    private Texture2D mTexture;
    private RawImage _RawImage;
    private Image _Image;
    private SkeletonRenderer mSkeleton;
    private SpriteRenderer _SpriteRender;
    private MeshRenderer _MeshRenderer;
    /// <summary>
    /// The first material seen in the Spine slot, kept as the source every override copy is made
    /// from.
    /// </summary>
    private Material mOriginalMat;

    public Texture2D mainTexture => mTexture;

    /// <summary>
    /// Each of these getters caches its GetComponent result and tries the lookup again while the
    /// component is absent.
    /// </summary>
    private RawImage mRawImage
    {
        get
        {
            if (_RawImage == null)
            {
                _RawImage = GetComponent<RawImage>();
            }
            return _RawImage;
        }
    }

    private Image mImage
    {
        get
        {
            if (_Image == null)
            {
                _Image = GetComponent<Image>();
            }
            return _Image;
        }
    }

    /// <summary>
    /// Also fills mSkeleton, which the Spine branch of LoadTexture reads directly.
    /// </summary>
    private bool IsSpine
    {
        get
        {
            if (mSkeleton == null)
            {
                mSkeleton = GetComponent<SkeletonRenderer>();
            }
            return mSkeleton != null;
        }
    }

    private SpriteRenderer mSpriteRender
    {
        get
        {
            if (_SpriteRender == null)
            {
                _SpriteRender = GetComponent<SpriteRenderer>();
            }
            return _SpriteRender;
        }
    }

    private MeshRenderer mMeshRenderer
    {
        get
        {
            if (_MeshRenderer == null)
            {
                _MeshRenderer = GetComponent<MeshRenderer>();
            }
            return _MeshRenderer;
        }
    }
    #endregion

    #region UnityFuncs
    /// <summary>
    /// assetData.path wins over targetPath when both are usable, and the old path is released only
    /// while playing.
    /// </summary>
    void LoadImage(bool isAssetReady, bool isPathReady)
    {
        // Kept so the check below can tell whether this call moved to a different path.
        var heldPath = currentPath;
        if (isAssetReady)
        {
            // An empty asset path logs and returns before currentPath or mTexture change.
            if (string.IsNullOrEmpty(assetData.path))
            {
                Debug.LogError("Missing Path: " + assetData.name, assetData);
                return;
            }

            if (Application.isPlaying)
            {
                if (currentPath != assetData.path)
                {
                    MonoSingleton<DynamicAssetManager>.Instance.RemoveTexture(currentPath, textureWriteEnable);
                }
            }


            currentPath = assetData.path;
        }
        else if (isPathReady)
        {
            if (Application.isPlaying)
            {
                if (currentPath != targetPath)
                {
                    MonoSingleton<DynamicAssetManager>.Instance.RemoveTexture(currentPath, textureWriteEnable);
                }
            }
            currentPath = targetPath;
        }

        // Only a new path, or one whose texture is missing, takes a reference; a reload of the path
        // already held keeps its one reference. OnDestroy or a path change releases it.
        if (currentPath != heldPath || !mTexture)
        {
            mTexture = MonoSingleton<DynamicAssetManager>.Instance.GetTexture(currentPath, textureWriteEnable, gameObject.GetHierarchyPath());
        }
    }


    public void LoadTexture(bool forceLoad = false)
    {
        // A source is ready when targetPath is set or assetData exists with a path other than
        // ".bytes"; with neither, the component is left untouched.
        bool isPathReady = !string.IsNullOrEmpty(targetPath);
        bool isAssetReady = assetData != null && assetData.path != ".bytes";
        if (!isPathReady && !isAssetReady)
        {
            return;
        }

        // True for the white placeholder, a changed assetData path, no held texture, forceLoad, a
        // held texture 64 pixels wide or less, or a changed targetPath without assetData; a held
        // 256-wide texture on an unchanged path without forceLoad skips LoadImage.
        bool needLoad = (mTexture == Texture2D.whiteTexture)
                         || (assetData && currentPath != assetData.path)
                         || !(mTexture && !forceLoad && mTexture.width > 64)
                         || (currentPath != targetPath && !assetData);

        if (needLoad)
        {
            LoadImage(isAssetReady, isPathReady);
        }

        // target records the component that received the texture.
        if (mImage != null)
        {
            mImage.sprite = CreateSprite(forceLoad);

            target = mImage;
        }
        else if (mRawImage != null)
        {
            mRawImage.texture = mTexture;
            target = mRawImage;
        }
        else if (mSpriteRender != null)
        {
            mSpriteRender.sprite = CreateSprite(forceLoad);
            target = mSpriteRender;
        }
        else if (mMeshRenderer != null)
        {
            target = mMeshRenderer;
            var mats = mMeshRenderer.sharedMaterials;
            // Material work is skipped when the slot already shows this texture and it is at least
            // 128 pixels wide.
            bool match =  mats != null  &&
                          materialIndex < mats.Length &&
                          mats[materialIndex] &&
                          mats[materialIndex].mainTexture &&
                          mats[materialIndex].mainTexture == mTexture &&
                          mats[materialIndex].mainTexture.width >= 128;

            if (match)
            {
                return;                             //有材质且材质的贴图相同
            }

            if (IsSpine)
            {
                // Cached on first use, so later calls keep copying from the same material.
                if (mOriginalMat == null)
                {
                    mOriginalMat = mMeshRenderer.sharedMaterials[materialIndex];
                }

                if (mOriginalMat == null)
                {
                    Debug.LogError(string.Format("material with index {0} could not be found.", materialIndex));
                    return;
                }

                //防止重复生成材质变体
                if (mOriginalMat.name.Contains("Clone"))
                {
                    // Strips "(Clone)" and looks for an atlas material of that name on the first
                    // atlas asset; if none matches, the clone itself stays the source.
                    var originalName = mOriginalMat.name.Replace("(Clone)", string.Empty);
                    var materials = mSkeleton.SkeletonDataAsset.atlasAssets[0].materials; // this by defualt is the orig material
                    var res = materials.FirstOrDefault(t => t.name == originalName);
                    if (res != null)
                    {
                        mOriginalMat = res;
                    }

                }

                // Each call makes a fresh copy with the texture under nameId, and the skeleton's
                // override map sends the original material to that copy.
                var customMaterialOverride = Instantiate(mOriginalMat); // then create a instance
                customMaterialOverride.SetTexture(nameId, mainTexture);
                // The old entry is removed before Add, because Dictionary.Add throws on a
                // duplicate key, and the copy it held is destroyed.
                if (mSkeleton.CustomMaterialOverride.ContainsKey(mOriginalMat))
                {
                    Destroy(mSkeleton.CustomMaterialOverride[mOriginalMat]);
                    mSkeleton.CustomMaterialOverride.Remove(mOriginalMat);
                }
                mSkeleton.CustomMaterialOverride.Add(mOriginalMat, customMaterialOverride);
            }
            else
            {
                // Without Spine the texture goes onto the shared material itself, so every
                // renderer using that material shows it.
                var mat = mMeshRenderer.sharedMaterials[materialIndex];
                mat.SetTexture(nameId, mainTexture);
            }
        }
        else
        {
            // The base GetMaterial returns null, so a material is set only when an override
            // returns one; target is left null otherwise.
            var setTextureScript = GetComponent<SetTextureScript>();
            if (setTextureScript)
            {
                var material = setTextureScript.GetMaterial(materialIndex);
                target = material;
                if (target != null)
                {
                    material.SetTexture(nameId, mainTexture);
                }
            }
        }
    }


    /// <summary>
    /// Logs and returns null when spriteInfo is missing; otherwise the sprite is cut from mTexture.
    /// </summary>
    Sprite CreateSprite(bool forceReload = false)
    {
        if (spriteInfo == null)
        {
            Debug.LogError("Not sprite info set for this.");
            return null;
        }

        // SpriteInfo returns its cached sprite unless it is dirty, built on another texture, or a
        // forced reload is asked for.
        return spriteInfo.CreateSprite(mTexture, forceReload);
    }

    private void Awake()
    {
        if (autoLoad)
        {
            LoadTexture();
        }
    }

    // Use this for initialization
    void Start()
    {
    }


    /// <summary>
    /// Gives back the reference for currentPath while playing; RemoveTexture ignores an empty path,
    /// so a component that never loaded releases nothing.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (Application.isPlaying)
        {
            MonoSingleton<DynamicAssetManager>.Instance.RemoveTexture(currentPath, textureWriteEnable);
        }
    }


    /// <summary>
    /// Sets target in the same order as LoadTexture without loading anything, so target names the
    /// display component even before a load.
    /// </summary>
    private void OnEnable()
    {
        //find target
        if (mImage != null)
        {
            target = mImage;
        }
        else if (mRawImage != null)
        {
            target = mRawImage;
        }
        else if (mSpriteRender != null)
        {
            target = mSpriteRender;
        }
        else if (mMeshRenderer != null)
        {
            target = mMeshRenderer;
        }
    }

    private void OnDisable()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (autoLoad)
        {
            LoadTexture();
        }
    }

    #endregion
}
