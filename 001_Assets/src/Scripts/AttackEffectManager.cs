/*
 * Creates and disposes the objects that carry AttackEffect. Initialize returns an action that
 * loads the effect prefabs by asset name and creates the folder object, and it must finish before
 * Play, which relies on both. Play instantiates the AttackEffect prefab through the
 * GameObjectCache, optionally attaches a named visual prefab as a child, and starts the effect. It
 * then hands the effect to an ActionListener with a callback that returns the child and the effect
 * to the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Priratix;
using UnityEngine;


namespace Forest
{

    /// <summary>
    /// 攻撃エフェクトマネージャ攻撃軌道データ生成の役割を担います.
    /// </summary>
    [RequireComponent(typeof(GameObjectCache))]
    public class AttackEffectManager : MonoBehaviour
    {
        GameObjectCache cache;

        GameObject folderObj;

        GameObject attackEffectPrefab;

        Dictionary<string, GameObject> prefabs;

        public IAction Initialize(Scene ownerScene)
        {
            return new CoroutineProcessor(InitializeProcess(ownerScene));
        }

        /// <summary>
        /// 攻撃エフェクトを再生します.
        /// </summary>
        public AttackEffect Play(Scene ownerScene, Unit attacker, Location targetLoc, AttackProperty attackProp, float damageRate, bool extraFinal, int? fixedDamage = null, bool isCounter = false)
        {

            var obj = cache.Instantiate(ownerScene, attackEffectPrefab, folderObj, false, attackProp.symbol);
            var attackEffect = obj.GetComponent<AttackEffect>();
            if (!string.IsNullOrEmpty(attackProp.prefab))
            {
                GameObject prefab;
                // An unregistered name throws. A registered name whose asset now compares equal to
                // null throws a separate error.
                if (!this.prefabs.TryGetValue(attackProp.prefab, out prefab))
                {
                    throw new System.Collections.Generic.KeyNotFoundException(attackProp.prefab + " は攻撃エフェクトマネージャに登録されていません.");
                }
                if (prefab == null)
                {
                    throw new System.InvalidOperationException(attackProp.prefab + " に対応するプレハブがロストしました.");
                }
                // This visual is the only child added here; DestroyAttackEffect treats child 0 as
                // this visual.
                cache.Instantiate(ownerScene, prefab, obj, true, "obj");
            }
            try
            {
                // Starts at the attacker's position; the trajectory setup inside Play then sets
                // the position it needs.
                attackEffect.transform.localPosition = attacker.View.Transform.position; // 初期位置を親と合わせておき、後で上書きしたときに補間できるように
            }
            catch (KeyNotFoundException e) { throw e; }
            // The object is switched on only after it is positioned and before its trajectory
            // starts.
            obj.SetActive(true);
            attackEffect.Play(attacker, targetLoc, attackProp, damageRate, extraFinal, fixedDamage, isCounter);
            new ActionListener(attackEffect, () => DestroyAttackEffect(attackEffect));
            return attackEffect;
        }

        IEnumerable<IAction> InitializeProcess(Scene ownerScene)
        {
            //アタックエフェクトプレハブの読み込み
            var prefabLoading = ownerScene.LoadAllAssets<GameObject>("effects/attack_effects");
            yield return prefabLoading;
            // Keys are asset names, and two assets with the same name make ToDictionary throw.
            this.prefabs = prefabLoading.Result.ToDictionary(obj => obj.name);
            // An asset named AttackEffect must be among those loaded, or this lookup throws.
            this.attackEffectPrefab = prefabs["AttackEffect"];
            this.folderObj = ownerScene.CreateGameObject(null, "attackEffects");
        }

        void Awake()
        {
            folderObj = null;
            this.cache = GetComponent<GameObjectCache>();
            this.prefabs = null;

        }

        /// <summary>
        /// 攻撃エフェクトオブジェクトの破棄
        /// </summary>
        void DestroyAttackEffect(AttackEffect attackEffect)
        {
            if (attackEffect == null) { return; }
            // Returns the visual child to the cache first, then the effect object itself.
            if (attackEffect.transform.childCount >= 1)
            {
                var obj = attackEffect.transform.GetChild(0).gameObject;
                cache.DestroyInstance(obj);
            }
            cache.DestroyInstance(attackEffect.gameObject);
        }

    }
}
