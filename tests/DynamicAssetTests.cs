using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DynamicAssetTests : Host
{
    [Fact]
    public void RawImageShowsTheDecodedTextureAndAChangedPathReleasesTheOldOne()
    {
        var asset = Add<RawImage>(a => a.targetPath = Wide);

        var shown = asset.GetComponent<RawImage>().texture;
        Assert.Equal((160, 80), (shown.width, shown.height));
        Assert.Same(asset.mainTexture, shown);
        Assert.Equal(1, References(Wide));

        asset.targetPath = Small;
        Engine.RunFrame(0.1f);
        Assert.Equal(32, asset.GetComponent<RawImage>().texture.width);
        Assert.Equal(0, References(Wide));
        Assert.False(shown);
    }
}
