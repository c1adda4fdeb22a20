/*
 * Checks the TORVILOR extensions for naming and finding objects by hierarchy path, and DistinctBy.
 */
using TORVILOR;
using UnityEngine;
using Xunit;

public class ExtensionsTests : Host
{
    [Fact]
    public void HierarchyPathsNameAndFindGameObjects()
    {
        var root = new GameObject("Root");
        var child = new GameObject("Child");
        child.transform.parent = root.transform;

        Assert.Equal("Root/Child", child.GetHierarchyPath());
        // The Transform form starts with a slash.
        Assert.Equal("/Root/Child", child.transform.GetHierarchyPath());
        Assert.Same(child.transform, "Root/Child".FindByHierarchyPath());
        Assert.Null("Root/None".FindByHierarchyPath());
        // Finding needs the full path from a root.
        Assert.Null("Child".FindByHierarchyPath());
    }

    [Fact]
    public void DistinctByKeepsTheFirstOfEachKeyInOrder()
    {
        // Keeps the first of each first letter, in order of appearance.
        Assert.Equal(new[] { "b1", "a1", "c1" }, new[] { "b1", "a1", "b2", "c1", "a2" }.DistinctBy(s => s[0]));
    }
}
