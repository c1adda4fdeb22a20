/*
 * Checks DynamicAssetManager through Host: reference counts per path and writable flag, logging of
 * a missing file or key, release when an asset is destroyed, the status text and its timed log,
 * the shared transparent sprite and the singleton's lifetime.
 */
using AssetBundleBrowser.AssetBundlePacker;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class DynamicAssetManagerTests : Host
{
    [Fact]
    public void EachHolderAddsAReferenceAndTheLastReleaseDestroysTheTexture()
    {
        var texture = Manager.GetTexture(Wide, false);
        // The same path and flag give the same texture and one more reference; writable true gives
        // a separate one.
        Assert.Same(texture, Manager.GetTexture(Wide, false));
        Assert.Equal(2, References(Wide));
        Assert.NotSame(texture, Manager.GetTexture(Wide, true));

        Manager.RemoveTexture(Wide, false);
        Assert.Equal(1, References(Wide));
        // Releasing one of two references leaves the texture alive; the last release destroys it.
        Assert.True(texture);
        Manager.RemoveTexture(Wide, false);
        Assert.False(texture);

        // After destruction the path loads anew, from a count of one.
        var reloaded = Manager.GetTexture(Wide, false);
        Assert.True(reloaded);
        Assert.Equal(1, References(Wide));
    }

    [Fact]
    public void AMissingFileOrKeyIsLogged()
    {
        Texture2D texture = null;
        Assert.Contains("Load Faild:missing.bytes", Console(() => texture = Manager.GetTexture("missing.bytes", false)));
        Assert.Null(texture);
        // The key is the path, an underscore and the writable flag.
        Assert.Contains("not find: missing.bytes_False", Console(() => Manager.RemoveTexture("missing.bytes", false)));
    }

    [Fact]
    public void DestroyingADynamicAssetInPlayModeReleasesItsReference()
    {
        var asset = Add<RawImage>(a => a.targetPath = Wide);
        var texture = asset.mainTexture;

        Object.Destroy(asset.gameObject);
        Assert.Equal(0, References(Wide));
        Assert.False(texture);
    }

    [Fact]
    public void LogStatusInfoListsEachLiveTextureAndIsLoggedEveryTwoSecondsWhileEnabled()
    {
        Add<RawImage>(a => a.targetPath = Wide);
        Manager.GetTexture(Wide, false);
        var status = Manager.LogStatusInfo();
        // Two references, the RawImage's and the direct call; the line names the size, path, flag
        // and holding GameObject.
        Assert.Matches(@"References: 2 <-- <color=green>0\.0MB wide\.png\.bytes +</color> writable: False +GO: <color=green>RawImage</color>", status);
        Assert.Contains("Total Textures: 1", status);

        Manager.logDetails = true;
        string Frames() => Console(() =>
        {
            for (int frame = 0; frame < 8; frame++)
            {
                Engine.RunFrame(0.5f);
            }
        });
        // Eight half-second frames are four seconds and give two status logs; Split gives one more
        // part than there are matches.
        Assert.Equal(2, Frames().Split("Total Textures: 1").Length - 1);
        Manager.enabled = false;
        // A disabled manager stops logging.
        Assert.DoesNotContain("Total Textures", Frames());
    }

    [Fact]
    public void TransparentSpriteIsOneShared2x2TransparentSprite()
    {
        var sprite = DynamicAssetManager.transparentSprite;
        Assert.Same(sprite, DynamicAssetManager.transparentSprite);
        Assert.Equal(new Rect(0, 0, 2, 2), sprite.rect);
        // 2x2 gives four pixels, each with alpha 0.
        Assert.All(sprite.texture.GetPixels32(), pixel => Assert.Equal(0, pixel.a));
        Assert.Equal(4, sprite.texture.GetPixels32().Length);
    }

    [Fact]
    public void TheManagerIsOneForAllCallersAndMadeAnewAfterItWasDestroyed()
    {
        var manager = Manager;
        Assert.Same(manager, MonoSingleton<DynamicAssetManager>.Instance);
        Assert.Single(SceneManager.GetActiveScene().GetRootGameObjects(), g => g.GetComponent<DynamicAssetManager>());

        Object.Destroy(manager.gameObject);
        Assert.False(manager);
        // Instance builds a new manager once the old one is destroyed.
        Assert.NotSame(manager, Manager);
        Assert.True(Manager);
    }
}
