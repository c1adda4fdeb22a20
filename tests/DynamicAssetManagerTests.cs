using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DynamicAssetManagerTests : Host
{
    [Fact]
    public void EachHolderAddsAReferenceAndTheLastReleaseDestroysTheTexture()
    {
        var texture = Manager.GetTexture(Wide, false);
        Assert.Same(texture, Manager.GetTexture(Wide, false));
        Assert.Equal(2, References(Wide));
        Assert.NotSame(texture, Manager.GetTexture(Wide, true));

        Manager.RemoveTexture(Wide, false);
        Assert.Equal(1, References(Wide));
        Assert.True(texture);
        Manager.RemoveTexture(Wide, false);
        Assert.False(texture);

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
}
