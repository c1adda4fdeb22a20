using System;
using System.IO;
using System.Text.RegularExpressions;
using AssetBundleBrowser.AssetBundlePacker;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The tests share the engine's static state: the singleton, the scene, Application.isPlaying and
// the console.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the engine's part for each test: a new empty scene in play mode, with no manager yet.
/// </summary>
public abstract class Host
{
    /// <summary>The example's sample images: 160x80 and 32x32.</summary>
    protected const string Wide = "wide.png.bytes", Small = "small.png.bytes";

    protected Host()
    {
        Application.isPlaying = false;
        foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            UnityEngine.Object.Destroy(root);
        }
        Application.isPlaying = true;
    }

    protected static DynamicAssetManager Manager => MonoSingleton<DynamicAssetManager>.Instance;

    /// <summary>A DynamicAsset with autoLoad on a GameObject with a T, set up while inactive, as a
    /// scene file holds it, then activated.</summary>
    protected static DynamicAsset Add<T>(Action<DynamicAsset> setUp) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        go.AddComponent<T>();
        var asset = go.AddComponent<DynamicAsset>();
        asset.autoLoad = true;
        setUp(asset);
        go.SetActive(true);
        return asset;
    }

    /// <summary>The references that LogStatusInfo shows for the path; 0 when it lists none.</summary>
    protected static int References(string path)
    {
        var match = Regex.Match(Manager.LogStatusInfo(), @"References: (\d+) <-- <color=green>[\d.,]+MB " + Regex.Escape(path) + " ");
        return match.Success ? int.Parse(match.Groups[1].Value) : 0;
    }

    /// <summary>What the action writes to the console.</summary>
    protected static string Console(Action action)
    {
        var writer = new StringWriter();
        var console = System.Console.Out;
        System.Console.SetOut(writer);
        try
        {
            action();
        }
        finally
        {
            System.Console.SetOut(console);
        }
        return writer.ToString();
    }
}
