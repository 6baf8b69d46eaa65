using System.Collections.Generic;
using UnityEngine;

namespace Forest
{
    /// <summary>
    /// <see cref="Transform"/> の拡張メソッド.
    /// </summary>
    public static class TransformExtension
    {
        /// <summary>
        /// 子孫の Transform を深さ優先で列挙する.
        /// </summary>
        /// <param name="self">起点.</param>
        /// <param name="includeSelf">起点自身も含めるなら真.</param>
        public static IEnumerable<Transform> TraverseHierarchy(this Transform self, bool includeSelf = false)
        {
            if (includeSelf)
            {
                yield return self;
            }
            foreach (Transform child in self)
            {
                foreach (var descendant in child.TraverseHierarchy(true))
                {
                    yield return descendant;
                }
            }
        }
    }
}
