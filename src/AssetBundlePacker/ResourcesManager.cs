using UnityEngine;

namespace AssetBundleBrowser.AssetBundlePacker
{
    public static class ResourcesManager
    {
        /// <summary>
        /// Loads the asset at the path; with instantiate the caller gets its own copy instead of the
        /// loaded asset. Null when there is none.
        /// </summary>
        public static T Load<T>(string path, bool instantiate) where T : Object
        {
            var asset = Resources.Load<T>(path);
            return instantiate && asset != null ? Object.Instantiate(asset) : asset;
        }
    }
}
