/*
 * Receives animation events on a unit's model and turns them into game actions, and keeps the tint
 * of the MeshRenderers below it in sync. Start finds the UnitModel on the parent, whose TargetUnit
 * and attack property feed the attack and trap handlers. Those handlers, like the camera calls,
 * return early unless the game is running. All attack handlers funnel into MultiAttack, which
 * picks target cells for the attack effect manager. Update combines inspector and script-set
 * colors into a shared MaterialPropertyBlock, only when a value changed; ExecuteInEditMode makes
 * this run in the editor too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Priratix;

namespace Forest
{
    /// <summary>
    /// モデルのアニメーションから、スクリプトに対して通知を送るコンポーネント.
    /// </summary>
    [ExecuteInEditMode()]
    public class UnitAnimation : MonoBehaviour
    {
        /// <summary>
        /// 色
        /// </summary>
        [SerializeField]
        private Color color = Color.white;
        
        /// <summary>
        /// 自己発光色
        /// </summary>
        [SerializeField]
        private Color emissionColor = new Color(1f, 1f, 1f, 1f);
        
        /// <summary>
        /// 自己発光の強度倍率
        /// </summary>
        [SerializeField, Range(0f, 1f)]
        private float emissionScale = 0f;
        
        /// <summary>
        /// スクリプト経由で設定される色
        /// </summary>
        private Color scriptControlledColor = Color.white;
        
        /// <summary>
        /// スクリプト経由で設定される自己発光色
        /// </summary>
        private Color scriptControlledEmissionColor = new Color(1f, 1f, 1f, 1f);
        
        /// <summary>
        /// スクリプト経由で設定される自己発光の強度倍率
        /// </summary>
        private float scriptControlledEmissionScale = 0f;
        
        /// <summary>
        /// 不透明なときに利用するマテリアル.
        /// </summary>
        [SerializeField]
        private Material opaqueMaterial;
        
        /// <summary>
        /// 半透明のときに利用するマテリアル.
        /// </summary>
        [SerializeField]
        private Material transparentMaterial;
        
        /// <summary>
        /// モデル.
        /// </summary>
        private UnitModel model;
        
        /// <summary>
        /// 前回のUpdate呼び出し時にUnitCatalogに設定されていた色.
        /// </summary>
        private Color? prevColor;
        
        /// <summary>
        /// 前回のUpdate呼び出し時にUnitCatalogに設定されていた自己発光色.
        /// </summary>
        private Color? prevEmissionColor;
        
        /// <summary>
        /// 前回のUpdate呼び出し時にUnitCatalogに設定されていた自己発光の強度.
        /// </summary>
        private float? prevEmissionScale;
        
        /// <summary>
        /// 前回のUpdate呼び出し時にスクリプト経由で設定されていた色.
        /// </summary>
        private Color? prevSCColor;
        
        /// <summary>
        /// 前回のUpdate呼び出し時にスクリプト経由で設定されていた自己発光色.
        /// </summary>
        private Color? prevSCEmissionColor;
        
        /// <summary>
        /// 前回のUpdate呼び出し時にスクリプト経由で設定されていた自己発光の強度.
        /// </summary>
        private float? prevSCEmissionScale;
        
        /// <summary>
        /// 色や発光度など、マテリアルが持つパラメータを設定するオブジェクト
        /// </summary>
        private MaterialPropertyBlock materialProperty;
        
        /// <summary>
        /// 属性で取得されない色情報を全部戻します.
        /// </summary>
        public void Reset()
        {
            // Unity also calls Reset when the component is reset in the editor; the two materials
            // are left as they are.
            this.color = Color.white;
            this.emissionColor = new Color(1f, 1f, 1f, 1f);
            this.emissionScale = 0f;
            this.scriptControlledColor = Color.white;
            this.scriptControlledEmissionColor = new Color(1f, 1f, 1f, 1f);
            this.scriptControlledEmissionScale = 0f;
            
            // Clearing every remembered value makes the next Update reapply the colors even if
            // they equal the ones already applied.
            this.prevColor = null;
            this.prevEmissionColor = null;
            this.prevEmissionScale = null;
            this.prevSCColor = null;
            this.prevSCEmissionColor = null;
            this.prevSCEmissionScale = null;
        }
        
        /// <summary>
        /// 攻撃時のアニメーションで通知が送られます.
        /// </summary>
        public void Attack()
        {
            // A target index of -1 means every cell in range that holds a valid target, here at
            // full damage rate 1.
            this.MultiAttack(-1, 1f, false, false);
        }
        
        /// <summary>
        /// 攻撃時のアニメーションで通知が送られます.
        /// </summary>
        /// <param name="damageRate">割合<param>
        public void AttackEx(float damageRate)
        {
            // Same as Attack, but the damage rate is supplied by the animation event.
            this.MultiAttack(-1, damageRate, false, false);
        }
        
        /// <summary>
        /// 0番目の攻撃でアニメーションによって呼び出されます.
        /// </summary>
        /// <param name="damageRate">割合<param>
        public void MultiAttack_Part0(float damageRate)
        {
            // Part N targets only the N-th location from RangeFilter; an index past the end makes
            // ElementAt throw, and MultiAttack's catch turns that into a silent return.
            this.MultiAttack(0, damageRate, false, false);
        }
        
        /// <summary>
        /// 1番目の攻撃でアニメーションによって呼び出されます.
        /// </summary>
        /// <param name="damageRate">割合<param>
        public void MultiAttack_Part1(float damageRate)
        {
            this.MultiAttack(1, damageRate, false, false);
        }
        
        /// <summary>
        /// 2番目の攻撃でアニメーションによって呼び出されます.
        /// </summary>
        /// <param name="damageRate">割合<param>
        public void MultiAttack_Part2(float damageRate)
        {
            this.MultiAttack(2, damageRate, false, false);
        }
        
        /// <summary>
        /// 3番目の攻撃でアニメーションによって呼び出されます.
        /// </summary>
        /// <param name="damageRate">割合<param>
        public void MultiAttack_Part3(float damageRate)
        {
            this.MultiAttack(3, damageRate, false, false);
        }
        
        /// <summary>
        /// 4番目の攻撃でアニメーションによって呼び出されます.
        /// </summary>
        /// <param name="damageRate">割合<param>
        public void MultiAttack_Part4(float damageRate)
        {
            this.MultiAttack(4, damageRate, false, false);
        }
        
        /// <summary>
        /// 5番目の攻撃でアニメーションによって呼び出されます.
        /// </summary>
        /// <param name="damageRate">割合<param>
        public void MultiAttack_Part5(float damageRate)
        {
            this.MultiAttack(5, damageRate, false, false);
        }
        
        /// <summary>
        /// 6番目の攻撃でアニメーションによって呼び出されます.
        /// </summary>
        /// <param name="damageRate">割合<param>
        public void MultiAttack_Part6(float damageRate)
        {
            this.MultiAttack(6, damageRate, false, false);
        }
        
        /// <summary>
        /// 7番目の攻撃でアニメーションによって呼び出されます.
        /// </summary>
        /// <param name="damageRate">割合<param>
        public void MultiAttack_Part7(float damageRate)
        {
            this.MultiAttack(7, damageRate, false, false);
        }
        
        /// <summary>
        /// 8番目の攻撃でアニメーションによって呼び出されます.
        /// </summary>
        /// <param name="damageRate">割合<param>
        public void MultiAttack_Part8(float damageRate)
        {
            this.MultiAttack(8, damageRate, false, false);
        }
        
        /// <summary>
        /// 9番目の攻撃でアニメーションによって呼び出されます.
        /// </summary>
        /// <param name="damageRate">割合<param>
        public void MultiAttack_Part9(float damageRate)
        {
            this.MultiAttack(9, damageRate, false, false);
        }
        
        /// <summary>
        /// 10番目の攻撃でアニメーションによって呼び出されます.
        /// </summary>
        /// <param name="damageRate">割合<param>
        public void MultiAttack_Part10(float damageRate)
        {
            this.MultiAttack(10, damageRate, false, false);
        }
        
        /// <summary>
        /// 11番目の攻撃でアニメーションによって呼び出されます.
        /// </summary>
        /// <param name="damageRate">割合<param>
        public void MultiAttack_Part11(float damageRate)
        {
            this.MultiAttack(11, damageRate, false, false);
        }
        
        /// <summary>
        /// 最後の攻撃割合です.
        /// </summary>
        /// <param name="damageRate">割合<param>
        public void ExtraFinalAttack(float damageRate)
        {
            // With both flags set, the attack type comes from the unit's skill instead of the
            // model's current attack, and extraFinal is passed on to the effect.
            this.MultiAttack(-1, damageRate, true, true);
        }
        
        /// <summary>
        /// 罠を建造します.
        /// </summary>
        public void BuildTrap()
        {
            // Does nothing unless the game is running and the parent model has a unit with a trap
            // generation and a building location.
            var gameMan = GameManager.Instance;
            if (!gameMan.IsRunning) return;
            if (model == null) return;
            
            var builder = model.TargetUnit;
            if (builder == null) return;
            
            var trapProp = builder.Generation.Trap;
            if (trapProp == null) return;
            
            var loc = GetBuildingLocation(builder);
            if (loc == null) return;

            var units = GameManager.Instance.GetUnitsByLocation(loc.Value);
            // An empty cell gets a new trap, and a cell holding exactly one trap that is still
            // under construction gets one more step of progress. Any other occupancy is left
            // alone.
            if (units.IsEmpty())
            {
                var trap = new Trap(builder);
                trap.Location = loc.Value;
                trap.Direction = builder.Direction;
                trap.Property = builder.Generation.Trap.Unit;
                trap.TrapProperty = builder.Generation.Trap;
                trap.Level = builder.Level;
                // Hp is set last, so Status.MaxHp is read after Property and Level are in place.
                trap.Hp = trap.Status.MaxHp;
                // GameManager is told about the trap before GameView builds its visuals and the
                // effect plays at the cell position.
                GameManager.Instance.OnBuildTrap(trap);
                GameView.Instance.BuildTrap(trap);
                
                EffectManager.Instance.Play("TrapInstalled", GameView.LocationToWorldPosition(loc.Value));
                PlayTrapBuildSE(trap);
            }
            else if (units.Count() == 1)
            {
                var unit = units.First();
                if (unit is Trap && ((Trap)unit).IsBuilding)
                {
                    var trap = (Trap)unit;
                    // Each build event adds one progress step; PlayTrapBuildSE reads IsBuilding
                    // after this increment.
                    trap.BuildingProgress += 1;
                    PlayTrapBuildSE(trap);
                }
            }
        }
        
        /// <summary>
        /// SE 再生を行います.
        /// </summary>
        /// <param name="name">名称</param>
        public void PlaySE(string name)
        {
            SoundManager.Instance.PlaySE(name);
        }
        
        /// <summary>
        /// 罠建造の SE 再生を行います.
        /// </summary>
        /// <param name="trap">罠</param>
        void PlayTrapBuildSE(Trap trap)
        {
            // The construction sound plays while the trap still reports IsBuilding, and the done
            // sound plays otherwise.
            if (trap.IsBuilding)
            {
                SoundManager.Instance.PlaySE("TrapConstruction");
            }
            else
            {
                SoundManager.Instance.PlaySE("TrapDone");
            }
        }

        /// <summary>
        /// 1 つのエフェクトを再生します
        /// </summary>
        /// <param name="name">エフェクトの総称</param>
        public void PlayEffect(string name)
        {
            // Uses the parent's position, so this object needs a parent transform.
            EffectManager.Instance.Play(name, transform.parent.position);
        }

        /// <summary>
        /// 足元に 1 つエフェクトを再生します
        /// </summary>
        /// <param name="name">エフェクトの総称</param>
        public void PlayEffect_OnFoot(string name)
        {
            // Uses this object's own position rather than the parent's.
            EffectManager.Instance.Play(name, transform.position);
        }

        /// <summary>
        /// 現在攻撃対象となっているユニットの場所にエフェクトを再生します
        /// </summary>
        /// <param name="name">エフェクトの総称</param>
        public void PlayEffect_OnCell(string name)
        {
            // ユニットが設定されていないとき（オーガナイズ画面等の演出時）は、
            // 自身の位置するセルの中心にエフェクトが出ます
            var unit = model.TargetUnit;
            if (unit != null)
            {
                // With a unit, the effect is centered on the location the unit stands on, not on
                // this model's transform.
                var pos = GameView.LocationToWorldPosition(unit.Location);
                EffectManager.Instance.Play(name, pos);
            }
            else
            {
                // Converting the world position to a location and back snaps it to the center of
                // that cell.
                var loc = GameView.WorldPositionToLocation(transform.position);
                var pos = GameView.LocationToWorldPosition(loc);
                EffectManager.Instance.Play(name, pos);
            }
        }
        
        /// <summary>
        /// カメラをズームインさせます
        /// </summary>
        /// <param name="time">ズームの所要時間</param>
        public void ZoomInCamera(float time)
        {
            // Outside a running game the call is ignored; inside one, the spotlight and the camera
            // zoom share the same duration.
            if (!GameManager.Instance.IsRunning) return;
            GameView.Instance.SpotIn(transform.position, time);
            GameView.Instance.CameraController.ZoomIn(transform.position, time);
        }

        /// <summary>
        /// カメラをズームアウトさせます
        /// </summary>
        /// <param name="time">ズームの所要時間</param>
        public void ZoomOutCamera(float time)
        {
            if (!GameManager.Instance.IsRunning) return;
            GameView.Instance.SpotOut(time);
            GameView.Instance.CameraController.ZoomOut(time);
        }
        
        /// <summary>
        /// 攻撃対象を作ります.
        /// </summary>
        /// <param name="damageRate">割合<param>
        public void MultiAttack(
            int targetIndex, float damageRate, bool extraAttack,
            bool extraFinal)
        {
            // Returns silently unless the game is running and the parent model has a unit and an
            // attack property.
            var gameMan = GameManager.Instance;
            if (!gameMan.IsRunning) return;
            if (model == null) return;
            
            var attacker = model.TargetUnit;
            if (attacker == null) return;
            
            var attackProp = model.CurrentAttackProperty;
            // For extra attacks the skill's AttackType replaces the model's current attack
            // property; a unit without a skill makes no attack.
            if (extraAttack)
            {
                var skillProp = attacker.Generation.Skill;
                if (skillProp == null) return;
                attackProp = skillProp.AttackType;
            }
            
            if (attackProp == null) return;
            
            try {
                var attackEffMan = GameView.Instance.AttackEffectManager;
                
                // Target cells come from the attacker's location, facing and attack range,
                // filtered by TestAttackTarget.
                var targets = RangeFilter.GetTargetLocations(
                    attacker.Location,
                    attacker.Direction,
                    u => attacker.TestAttackTarget(u),
                    attacker.Status.AttackRange
                );
                
                // The branches are tried in order. An All trajectory plays once at the attacker's
                // own location, ignoring targets and targetIndex. The random-front range and then
                // targetIndex are checked only when the trajectory is not All.
                if (attackProp.trajectory == AttackTrajectory.All)
                {
                    attackEffMan.Play(
                        model.OwnerScene, model.TargetUnit, attacker.Location,
                        attackProp, damageRate, extraFinal);
                }
                else if (attacker.Status.AttackRange == CellRange.X3_RandomFront)
                {
                    // Keeps only cells holding at least one unit that passes TestAttackTarget.
                    // Integer Random.Range excludes the upper bound, so with 3 such cells the
                    // index is 0, 1 or 2. No such cells means no attack.
                    var filteredTargets = targets.Where(loc =>
                        gameMan.GetUnitsByLocation(loc).Where(
                            unit => attacker.TestAttackTarget(unit)).Any()).ToArray();
                    if (filteredTargets.Length > 0)
                    {
                        var index = UnityEngine.Random.Range(0, filteredTargets.Length);
                        attackEffMan.Play(
                            model.OwnerScene, model.TargetUnit, filteredTargets[index],
                            attackProp, damageRate, extraFinal);
                    }
                }
                else if (targetIndex < 0)
                {
                    // Plays one effect for each cell that contains a valid target, skipping the
                    // others.
                    foreach (var loc in targets)
                    {
                        var units = gameMan.GetUnitsByLocation(loc).Where(
                            u => attacker.TestAttackTarget(u));
                        if (!units.Any()) continue;
                        attackEffMan.Play(
                            model.OwnerScene, model.TargetUnit, loc,
                            attackProp, damageRate, extraFinal);
                    }
                }
                else
                {
                    // targetIndex picks from the unfiltered target list, so a chosen cell without
                    // a valid target ends the call instead of moving on to another cell.
                    var loc = targets.ElementAt(targetIndex);
                    var units = gameMan.GetUnitsByLocation(loc).Where(
                        u => attacker.TestAttackTarget(u));
                    if (!units.Any()) return;
                    attackEffMan.Play(
                        model.OwnerScene, model.TargetUnit, loc,
                        attackProp, damageRate, extraFinal);
                }
            } catch (Exception e)
            {
                // Any exception from target selection or playback is swallowed, and the attack is
                // skipped.
                return;
            }
        }
        
        /// <summary>
        /// 色
        /// </summary>
        public Color Color
        {
            // Only the script-set tint is exposed here; the inspector color stays separate, and
            // UpdateColor multiplies the two.
            get { return this.scriptControlledColor; }
            set { this.scriptControlledColor = value; }
        }
        
        /// <summary>
        /// 自己発光色
        /// </summary>
        public Color EmissionColor
        {
            get { return this.scriptControlledEmissionColor; }
            set { this.scriptControlledEmissionColor = value; }
        }
        
        /// <summary>
        /// 自己発光の強度倍率
        /// </summary>
        public float EmissionScale
        {
            // Added to the inspector emissionScale rather than multiplied with it.
            get { return this.scriptControlledEmissionScale; }
            set { this.scriptControlledEmissionScale = value; }
        }
        
        /// <summary>
        /// 不透明なときに利用するマテリアル.
        /// </summary>
        public Material OpaqueMaterial
        {
            get
            {
                return this.opaqueMaterial;
            }
            set
            {
                // Clearing prevColor makes the next Update reapply the colors, and with them this
                // material, even though no color changed.
                this.opaqueMaterial = value;
                this.prevColor = null;
            }
        }
        
        /// <summary>
        /// 半透明のときに利用するマテリアル.
        /// </summary>
        public Material TransparentMaterial
        {
            get
            {
                return this.transparentMaterial;
            }
            set
            {
                this.transparentMaterial = value;
                this.prevColor = null;
            }
        }
        
        /// <summary>
        /// 建築可能な場所を返します.
        /// </summary>
        /// <param name="builder">罠を建てるユニット</param>
        /// <returns>罠が建てられる場所<returns>
        private Location? GetBuildingLocation(Unit builder)
        {
            // Delegates to the unit with its current facing; null means there is no place to
            // build.
            return builder.GetBuildingLocation(builder.Direction);
        }
        
        /// <summary>
        /// 初期化.
        /// </summary>
        private void Start()
        {
            // model stays null when there is no parent or the parent has no UnitModel; the attack
            // and build handlers then return early.
            this.model = null;
            // This one property block is reused for every renderer in UpdateColor.
            this.materialProperty = new MaterialPropertyBlock();
            if (transform.parent != null)
            {
                this.model = transform.parent.GetComponent<UnitModel>();
            }
            foreach (var renderer in GetComponentsInChildren<MeshRenderer>())
            {
                // GetComponentsInChildren also returns this object's own MeshRenderer.
                renderer.receiveShadows = false;
            }
        }
        
        /// <summary>
        /// パラメータが変化した時に呼ばれます.
        /// </summary>
        private void OnValidate()
        {
            // Rerunning Start refreshes materialProperty and model when an inspector value changes
            // in edit mode, and clearing prevColor forces the next Update to reapply the colors.
            Start();
            this.prevColor = null;
        }
        
        /// <summary>
        /// 色を更新します.
        /// </summary>
        void Update()
        {
            bool shouldUpdate = false;
            // A null remembered value means the colors were never applied or were invalidated by
            // Reset, OnValidate or a material change.
            if (prevColor == null ||
                prevColor.Value != color ||
                prevEmissionColor == null ||
                prevEmissionColor.Value != emissionColor ||
                prevEmissionScale == null ||
                prevEmissionScale.Value != emissionScale ||
                prevSCColor == null ||
                prevSCColor.Value != scriptControlledColor ||
                prevSCEmissionColor == null ||
                prevSCEmissionColor.Value != scriptControlledEmissionColor ||
                prevSCEmissionScale == null ||
                prevSCEmissionScale.Value != scriptControlledEmissionScale)
            {
                shouldUpdate = true;
            }
            if (!shouldUpdate)
            {
                return;
            }
            
            // All renderers are updated together, then the applied values are stored so later
            // frames skip this work until something changes.
            foreach (var renderer in TargetRenderer)
            {
                UpdateColor(renderer);
            }
            
            this.prevColor = color;
            this.prevEmissionColor = emissionColor;
            this.prevEmissionScale = emissionScale;
            this.prevSCColor = scriptControlledColor;
            this.prevSCEmissionColor = scriptControlledEmissionColor;
            this.prevSCEmissionScale = scriptControlledEmissionScale;
        }
        
        /// <summary>
        /// 色の変更対象となる renderer を取得します
        /// </summary>
        /// <value>色の変更対象となる renderer</value>
        private IEnumerable<MeshRenderer> TargetRenderer
        {
            get
            {
                // Walks every transform that TraverseHierarchy yields from this one and returns
                // those that carry a MeshRenderer.
                foreach (var transform in this.transform.TraverseHierarchy())
                {
                    MeshRenderer renderer = transform.GetComponent<MeshRenderer>();
                    if (renderer != null)
                    {
                        yield return renderer;
                    }
                }
            }
        }
        
        /// <summary>
        /// 色を更新します.
        /// </summary>
        /// <param name="renderer">レンダラ</param>
        private void UpdateColor(MeshRenderer renderer)
        {
            // Colors combine component by component: inspector (1,1,1,1) times script
            // (1,0.5,0.5,0.5) gives (1,0.5,0.5,0.5). Emission scales add, so 0.3 plus 0.2 gives
            // 0.5.
            var color = this.color * this.scriptControlledColor;
            var emissionColor = this.emissionColor * this.scriptControlledEmissionColor;
            var emissionScale = this.emissionScale + this.scriptControlledEmissionScale;
            
            // The block is shared across renderers and calls, so it is cleared before it is filled
            // again.
            materialProperty.Clear();
            materialProperty.AddColor("_Color", color);
            
        	// A combined scale at or below float.Epsilon writes black emission with scale 0
        	// instead of the configured emission color.
        	if (emissionScale > float.Epsilon)
            {
                materialProperty.AddColor("_EmissionColor", emissionColor);
                materialProperty.AddFloat("_EmissionScale", emissionScale);
            }
            else
            {
                materialProperty.AddColor("_EmissionColor", new Color(0f, 0f, 0f, 0f));
                materialProperty.AddFloat("_EmissionScale", 0f);
            }
            
            // Alpha under 1 selects the transparent material; in the example above, alpha 0.5
            // picks transparentMaterial.
            if (color.a < 1f)
            {
                renderer.sharedMaterial = this.transparentMaterial;
            }
            else
            {
                renderer.sharedMaterial = this.opaqueMaterial;
            }
            // The colors go through the property block per renderer, so the shared material asset
            // itself keeps its own values.
            renderer.SetPropertyBlock(materialProperty);
        }
    }
}
