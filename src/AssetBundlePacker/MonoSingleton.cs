using UnityEngine;

namespace AssetBundleBrowser.AssetBundlePacker
{
    /// <summary>
    /// The one T of the program, made on first use on a GameObject of its own, and made anew after
    /// it was destroyed.
    /// </summary>
    public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
    {
        private static T mInstance;

        public static T Instance
        {
            get
            {
                if (mInstance == null)
                {
                    // Kept before Init, so Init may use Instance.
                    mInstance = new GameObject(typeof(T).Name).AddComponent<T>();
                    mInstance.Init();
                }
                return mInstance;
            }
        }

        protected virtual void Init()
        {
        }
    }
}
