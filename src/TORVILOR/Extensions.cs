/*
 * Extension helpers for filtering a sequence by key and for naming or finding objects by their
 * scene hierarchy path.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TORVILOR
{
    public static class Extensions
    {
        /// <summary>
        /// Lazily yields the first element for each key and skips later elements whose key was
        /// already seen.
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>
(this IEnumerable<TSource> source, System.Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Returns gameObject path in scene hierarchy.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>Hierarchy path made of object names separated by '/'</returns>
        public static string GetHierarchyPath(this GameObject obj)
        {
            // A child Icon under Panel under root Canvas gives "Canvas/Panel/Icon", without the
            // leading slash that the Transform overload keeps.
            string path = "/" + obj.name;
            while (obj.transform.parent != null)
            {
                obj = obj.transform.parent.gameObject;
                path = "/" + obj.name + path;
            }
            return path.Substring(1);
        }
        public static string GetHierarchyPath(this Transform obj)
        {
            string path = "/" + obj.name;
            while (obj.parent != null)
            {
                obj = obj.parent;
                path = "/" + obj.name + path;
            }
            return path;
        }

        /// <summary>
        /// Expects the GameObject form: the first segment must name a root of the active scene, and
        /// each later segment is found with Transform.Find under the previous match; any miss
        /// returns null.
        /// </summary>
        public static Transform FindByHierarchyPath(this string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var items = path.Split('/');
            var rootObjects = SceneManager.GetActiveScene().GetRootGameObjects();
            Transform target = null;
            for (var i = 0; i < rootObjects.Length; i++)
            {
                if (rootObjects[i].name == items[0])
                {
                    target = rootObjects[i].transform;
                    break;
                }
            }

            for (int i = 1; target != null && i < items.Length; i++)
            {
                target = target.Find(items[i]);
            }
            return target;
        }
    }
}
