using System.Collections.Generic;
using UnityEngine;

namespace Priratix
{
    /// <summary>
    /// プレハブの実体を使い回す. 破棄された実体は非表示でこのオブジェクトの下に置かれ, 同じプレハブの次の生成に使われる.
    /// </summary>
    public class GameObjectCache : MonoBehaviour {
        /// <summary>プレハブ → 使われていない実体.</summary>
        private Dictionary<GameObject, Stack<GameObject>> pool = new Dictionary<GameObject, Stack<GameObject>>();

        /// <summary>実体 → そのプレハブ.</summary>
        private Dictionary<GameObject, GameObject> prefabs = new Dictionary<GameObject, GameObject>();

        /// <summary>
        /// 有効な実体を生成する. 名前はプレハブの名前.
        /// </summary>
        public GameObject Instantiate(Scene ownerScene, GameObject prefab, GameObject parent) {
            return Instantiate(ownerScene, prefab, parent, true, prefab.name);
        }

        /// <summary>
        /// 実体を生成する. 使われていない実体があればそれを使う.
        /// </summary>
        /// <param name="ownerScene">実体を所有するシーン (シーンの外からなら null).</param>
        /// <param name="prefab">プレハブ.</param>
        /// <param name="parent">親.</param>
        /// <param name="active">有効にするなら真.</param>
        /// <param name="name">実体の名前.</param>
        public GameObject Instantiate(Scene ownerScene, GameObject prefab, GameObject parent, bool active, string name) {
            Stack<GameObject> unused;
            GameObject obj = null;
            if (pool.TryGetValue(prefab, out unused)) {
                while (obj == null && unused.Count > 0) {
                    obj = unused.Pop();
                }
            }
            if (obj == null && ownerScene == null) {
                // シーンの外 (ボタンの押下など) からの生成.
                obj = Object.Instantiate(prefab, parent != null ? parent.transform : null, false);
                obj.name = name;
                prefabs[obj] = prefab;
            } else if (obj == null) {
                obj = ownerScene.InstantiateGameObject(prefab, parent, name);
                prefabs[obj] = prefab;
            } else {
                obj.name = name;
                obj.transform.SetParent(parent != null ? parent.transform : null, false);
            }
            obj.SetActive(active);
            return obj;
        }

        /// <summary>
        /// 実体を破棄する. このキャッシュが生成したものなら使い回しに回す.
        /// </summary>
        public void DestroyInstance(GameObject obj) {
            GameObject prefab;
            if (obj == null) {
                return;
            }
            if (!prefabs.TryGetValue(obj, out prefab)) {
                Destroy(obj);
                return;
            }
            obj.SetActive(false);
            obj.transform.SetParent(transform, false);
            Stack<GameObject> unused;
            if (!pool.TryGetValue(prefab, out unused)) {
                pool[prefab] = unused = new Stack<GameObject>();
            }
            unused.Push(obj);
        }
    }
}
