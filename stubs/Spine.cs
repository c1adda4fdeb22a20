// Stand-in for the Spine runtime's Unity component, not the runtime: only the members that the
// project, its example and its tests call. It draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset SkeletonDataAsset;

        /// <summary>Materials to draw instead of the original ones, keyed on the original.</summary>
        public Dictionary<Material, Material> CustomMaterialOverride = new Dictionary<Material, Material>();
    }

    public class SkeletonDataAsset : ScriptableObject
    {
        public AtlasAsset[] atlasAssets;
    }

    public class AtlasAsset : ScriptableObject
    {
        /// <summary>The atlas pages' original materials.</summary>
        public Material[] materials;
    }
}
