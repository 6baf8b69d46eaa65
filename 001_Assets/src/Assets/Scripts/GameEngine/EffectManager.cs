using System.Collections.Generic;
using System.Linq;
using Priratix;
using UnityEngine;

namespace Forest
{
    /// <summary>
    /// 名前でエフェクト (アセットバンドル effects/effect のプレハブ) を再生する.
    /// </summary>
    public class EffectManager
    {
        public const string AssetBundleName = "effects/effect";

        private static EffectManager s_instance;

        private Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        public static EffectManager Instance
        {
            get { return s_instance ?? (s_instance = new EffectManager()); }
        }

        /// <summary>
        /// エフェクトのプレハブを読み込む (アセットバンドルはロード済みのこと).
        /// </summary>
        public IAction Initialize(Scene ownerScene)
        {
            var loading = ownerScene.LoadAllAssets<GameObject>(AssetBundleName);
            return new ActionListener(loading, () => this.prefabs = loading.Result.ToDictionary(obj => obj.name));
        }

        /// <summary>
        /// ゲーム画面のシーンでエフェクトを再生する.
        /// </summary>
        public Effect Play(string name, Vector3 position)
        {
            return Play(GameView.Instance.OwnerScene, name, position, null);
        }

        /// <summary>
        /// エフェクトを再生する. パーティクルが全て終わると破棄される.
        /// </summary>
        /// <param name="ownerScene">エフェクトを所有するシーン.</param>
        /// <param name="name">エフェクト名.</param>
        /// <param name="position">位置 (親があれば親からの位置).</param>
        /// <param name="parent">親 (null ならなし).</param>
        public Effect Play(Scene ownerScene, string name, Vector3 position, GameObject parent)
        {
            GameObject prefab;
            if (string.IsNullOrEmpty(name) || !this.prefabs.TryGetValue(name, out prefab))
            {
                Debug.LogWarning("エフェクト " + name + " は読み込まれていません.");
                return new Effect(null);
            }
            var obj = ownerScene.InstantiateGameObject(prefab, parent, name);
            if (parent != null)
            {
                obj.transform.localPosition = position;
            }
            else
            {
                obj.transform.position = position;
            }
            var effect = new Effect(obj);
            foreach (var particle in effect.ParticleSystem)
            {
                particle.Play();
            }
            if (effect.ParticleSystem.All(particle => !particle.loop))
            {
                Object.Destroy(obj, effect.ParticleSystem.Select(particle => particle.duration).DefaultIfEmpty(0f).Max());
            }
            return effect;
        }
    }
}
