/*
 * Keeps one decoded Texture2D for each pair of path and writability, counts the users holding it,
 * and destroys it when the count reaches zero. GetTexture returns the cached texture with one more
 * reference, or decodes raw image bytes from a TextAsset. RemoveTexture takes one reference away.
 * Entries stay in the map after their texture is destroyed, and the next GetTexture for that key
 * loads it again. Init starts a coroutine that can log every cached texture with its memory size
 * every two seconds.
 */
using AssetBundleBrowser.AssetBundlePacker;
using TORVILOR;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Profiling;
using Debug = UnityEngine.Debug;


/// <summary>
/// 1. each dynamic asset node will request one texture
/// 2. Dynamic asset node will increase/decrease texture referred count
/// 3. DynamicAssetManager will check referred count of texture and will destroy if no reference anymore
/// </summary>
public class DynamicAssetManager : MonoSingleton<DynamicAssetManager>
{
    #region Variables

    public class TextureInfo
    {
        private int _count;
        /// <summary>
        /// A value below zero is stored as zero, and any set that lands on zero disposes the
        /// texture, so RemoveTexture's decrement is what frees it.
        /// </summary>
        public int count
        {
            get
            {
                return _count;
            }
            set
            {
                _count = value;
                if (_count < 0)
                {
                    _count = 0;
                }
                if (_count == 0)
                {
                    Dispose();
                }
            }
        }

        public Texture2D texture;
        public bool writeable;
        public string path;
        public string gameObjectName;

        /// <summary>
        /// Destroys the texture when no references remain or force is set, then unloads unused
        /// assets and runs a garbage collection.
        /// </summary>
        public void Dispose(bool force = false)
        {
            if(count == 0 || force)
            {
                Resources.UnloadUnusedAssets();
                UnityEngine.Object.Destroy(texture);
                Resources.UnloadUnusedAssets();
                Resources.UnloadUnusedAssets();
                System.GC.Collect();
            }
        }
    }

    #endregion

    #region Variables

    private static readonly WaitForSeconds OneSecond = new WaitForSeconds(1);
    private static readonly WaitForSeconds TwoSecond = new WaitForSeconds(2);

    public bool logDetails = false;

    DynamicAssetManager mInstance;
    /// <summary>
    /// Keyed by path, "_" and the writable flag, e.g. "icons/hero_False", so one image loaded
    /// writable and read-only gives two textures with separate counts.
    /// </summary>
    Dictionary<string, TextureInfo> mCached = new Dictionary<string, TextureInfo>();

    private static Sprite m_TransparentSprite = null;

    #endregion

    #region Unity Methods

    /// <summary>
    /// Ends once the component is disabled or its GameObject is deactivated, checked after each
    /// two-second wait; logDetails can change while it runs.
    /// </summary>
    private IEnumerator CheckReference()
    {
        while(this.enabled && this.gameObject.activeSelf)
        {
            if(logDetails)
            {
                Debug.Log(MonoSingleton<DynamicAssetManager>.Instance.LogStatusInfo());
            }
            yield return TwoSecond;
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Destroyed textures are skipped, and sizes are shown in megabytes, so 2097152 bytes shows as
    /// 2.0MB. The totals line comes after the per-texture lines.
    /// </summary>
    public string LogStatusInfo()
    {
        var builder = new StringBuilder();
        var head = "Total Textures: {0}  <color=red>Memories: {1:F1}MB/{2:F1}MB</color>\n";
        var format = "References: {0} <-- <color=green>{4:F1}MB {1}</color> writable: {2}   GO: <color=green>{3}</color>\n";

        var totalCount = 0;
        var totalMemory = 0f;
        foreach (var info in mCached.Values)
        {
            if (!info.texture) continue;
            var memory = Profiler.GetRuntimeMemorySizeLong(info.texture) * 1f / 1024 / 1024;
            totalMemory += memory;
            totalCount++;
            builder.AppendFormat(format, info.count, info.path.PadRight(60), info.writeable.ToString().PadRight(10), info.gameObjectName, memory);
        }

        var totalAllocatedMemory = Profiler.GetTotalAllocatedMemoryLong() * 1f / 1024 / 1024;
        builder.AppendFormat(head, totalCount, totalMemory, totalAllocatedMemory);

        // Backslashes in paths and names are shown as forward slashes.
        return builder.ToString().Replace('\\', '/');
    }

    protected override void Init()
    {
        base.Init();

        StartCoroutine(CheckReference());
    }

    public Texture2D GetTexture(string path, bool textureWritable, string name = "")
    {
        try
        {
            TextureInfo info = null;
            var key = path + "_" + textureWritable;
            if (mCached.ContainsKey(key))
            {
                info = mCached[key];
                // A texture destroyed when its count reached zero fails this test, so the old
                // entry is reused and its image loaded again.
                if (info.texture != null)
                {
                    info.count++;
                    return info.texture;
                }
            }

            if (info == null)
            {
                info = new TextureInfo
                {
                    writeable = textureWritable,
                    path = path,
                    gameObjectName = name
                };
            }
            var textAsset = ResourcesManager.Load<TextAsset>( path, false );
            var bytes = textAsset.bytes;
            // LoadImage replaces the 2x2 size with the image's own size; markNonReadable is the
            // inverse of writeable, so a read-only texture drops its CPU-side copy after upload.
            info.texture = new Texture2D(2, 2, TextureFormat.RGBA32, false) {name = path.Split('/').Last()};
            info.texture.LoadImage(bytes, !info.writeable);
            info.count++;
            mCached[key] = info;

            return info.texture;
        }
        catch (Exception)
        {
            // Any exception leaves the count unchanged and returns null.
            Debug.LogError("Load Faild:" + path + "\n" );
        }

        return null;
    }

    /// <summary>
    /// Empty paths are ignored; an unknown key only logs an error.
    /// </summary>
    public void RemoveTexture(string path, bool textureWritable)
    {
        if (string.IsNullOrEmpty(path))
        {
            return;
        }


        var key = path + "_" + textureWritable;
        if (mCached.ContainsKey(key))
        {
            mCached[key].count--;
        }
        else
        {
            Debug.LogError("not find: " + key);
        }
    }


    /// <summary>
    /// Built once and shared: a 2x2 white texture with zero alpha that is kept out of saved scenes
    /// and builds.
    /// </summary>
    public static Sprite transparentSprite
    {
        get
        {
            if (m_TransparentSprite == null)
            {
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false)
                {
                    hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild
                };

                Color32 color = new Color32(255, 255, 255, 0);
                texture.SetPixels32(new Color32[] { color, color, color, color });
                texture.Apply();

                m_TransparentSprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), Vector2.one * 0.5f, 100, 0, SpriteMeshType.FullRect);
                m_TransparentSprite.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
                m_TransparentSprite.name = "transparentSprite";
            }
            return m_TransparentSprite;
        }
    }

    #endregion
}
