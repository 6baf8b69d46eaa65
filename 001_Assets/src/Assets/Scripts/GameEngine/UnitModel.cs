/*
 * Presents one game unit in the scene and keeps it in step with the unit's state. Setup binds a
 * scene and either a Unit or a bare UnitProperty, then reuses the loaded model when the property
 * symbol is unchanged or loads model and animator controller asynchronously through SetupProcess,
 * returning an action to wait on. Each frame, Update refreshes the trap build gauge, animator
 * parameters, condition tinting and transform from the bound unit. Game events such as Attack,
 * Damage, Heal and condition changes set animator triggers and play effects, with looping
 * condition effects tracked per kind in condEffects. Cleanup resets and hides the view and sets
 * isDead, which halts Update until Heal revives it.
 */
using Priratix;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Forest
{
    /// <summary>
    /// ユニットのモデルクラス
    /// </summary>
    public class UnitModel : MonoBehaviour, IUnitView
    {
        /// <summary>
        /// When true, UpdateTransform leaves localPosition alone and only applies rotation and
        /// model scale, so the object can be placed by other code.
        /// </summary>
        [SerializeField]
        private bool ignoreLocation;

        /// <summary>オーナーシーン</summary>
        private Scene ownerScene;

        /// <summary>アニメータ</summary>
        private Animator animator;

        /// <summary>ユニットのアニメ再生クラス</summary>
        private UnitAnimation unitAnim;

        /// <summary>モデルインスタンス</summary>
        private GameObject model;

        /// <summary>ユニットオブジェクト</summary>
        private Unit unit;

        /// <summary>ユニットプロパティ</summary>
        private UnitProperty prop;

        /// <summary>現在の付加効果</summary>
        private ConditionKind? currentCond;

        /// <summary>付加効果制御</summary>
        private float condColorTimer = 0f;

        /// <summary>現在の攻撃情報</summary>
        private AttackProperty currentAttack;


        /// <summary>死亡したかどうか</summary>
        private bool isDead = false;

        /// <summary>状態異常効果</summary>
        private Dictionary<ConditionKind, Effect> condEffects;

        /// <summary>罠設置ゲージ</summary>
        private TrapBuildGauge trapBuildGauge;


        private static float s_tilt;
        private static float s_posZ;

        public static float Tilt { get { return s_tilt; } set { s_tilt = value; } }
        public static float ZPositionOffset { get { return s_posZ; } set { s_posZ = value; } }


        public Scene OwnerScene { get { return ownerScene; } }

        public Unit TargetUnit { get { return unit; } }

        /// <summary>
        /// Transformの取得
        /// </summary>
        public Transform Transform { get { return transform; } }

        /// <summary>
        /// GameObjectの取得
        /// </summary>
        public GameObject GameObject { get { return gameObject; } }

        /// <summary>
        /// 現在の付加効果
        /// </summary>
        public ConditionKind? CurrentCondition { get { return currentCond; } }

        /// <summary>
        /// 現在の攻撃情報の取得
        /// </summary>
        public AttackProperty CurrentAttackProperty { get { return currentAttack; } }

        /// <summary>
        /// True while an attack, extra attack or build is pending or playing. The bool checks catch
        /// the frames after a trigger was set, and the layer 0 state names catch the animation
        /// itself once it is running. Damage uses this to keep a hit reaction from interrupting an
        /// attack.
        /// </summary>
        public bool IsAttacking
        {
            get
            {
                if (animator.GetBool("Attack"))
                {
                    return true;
                }
                if (animator.GetBool("ExtraAttack"))
                {
                    return true;
                }
                if (animator.GetBool("Build"))
                {
                    return true;
                }
                AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
                return info.IsName("Base Layer.attack") ||
                    info.IsName("Base Layer.extraAttack") ||
                    info.IsName("Base Layer.build");
            }
        }

        /// <summary>
        /// Binds a live unit and takes its display data from unit.Property.
        /// </summary>
        public IAction Setup(Scene ownerScene, Unit unit)
        {
            return Setup(ownerScene, unit, unit.Property);
        }

        /// <summary>
        /// With no unit, only the property's model is shown: SetupProcess and Reinitialize
        /// deactivate the object, and Update returns early because unit is null.
        /// </summary>
        public IAction Setup(Scene ownerScene, UnitProperty prop)
        {
            return Setup(ownerScene, null, prop);
        }

        /// <summary>
        /// Does nothing while the view is inactive in the hierarchy, for example after Cleanup or
        /// before an enemy is activated. The stored attack is exposed through CurrentAttackProperty
        /// until the next attack, build or cleanup replaces it.
        /// </summary>
        public void Attack(AttackProperty attackProp)
        {
            if (!animator.gameObject.activeInHierarchy)
            {
                return;
            }

            currentAttack = attackProp;
            animator.SetTrigger("Attack");
        }

        /// <summary>
        /// Building carries no attack data, so currentAttack is cleared before the Build trigger.
        /// </summary>
        public void BuildTrap()
        {
            if (!animator.gameObject.activeInHierarchy)
            {
                return;
            }

            currentAttack = null;
            animator.SetTrigger("Build");
        }

        /// <summary>
        /// 追加攻撃
        /// </summary>
        /// <param name="attackProp"></param>
        public void ExtraAttack(AttackProperty attackProp)
        {
            if (!animator.gameObject.activeInHierarchy)
            {
                return;
            }

            currentAttack = null;   // 追加攻撃演出内でエフェクト再生を行わないので、攻撃情報は渡さない

            GameView.Instance.BeginExtraAttack();

            // The extra attack animation runs on unscaled time so it ignores Time.timeScale;
            // OnExtraAttackFinished switches the animator back to Normal.
            animator.updateMode = AnimatorUpdateMode.UnscaledTime;
            animator.SetTrigger("ExtraAttack");
        }

        /// <summary>
        /// A trap hit while it is still being built is torn down at once through Cleanup, whatever
        /// the damage amount, and none of the hit effects below are played.
        /// </summary>
        public void Damage(Unit attacker, AttackProperty attackProp, int damage, int prevHp)
        {
            if (IsTrapBuilding())
            {
                isDead = true;
                Cleanup();
                return;
            }

            if (!animator.gameObject.activeInHierarchy)
            {
                return;
            }

            // Defeat is set only on the hit that takes HP from above zero to dead, so further hits
            // on an already dead unit do not set it again and only play the Damage trigger when no
            // attack is running.
            if (unit.IsDead && prevHp > 0)
            {
                animator.SetBool("Defeat", true);
            }
            else
            {
                if (!IsAttacking)
                {
                    animator.SetTrigger("Damage");
                }
            }

            // The damage number and critical effect are skipped for traps whose durability has
            // reached zero or below; every other unit shows a red number on a critical hit and a
            // white one otherwise.
            if (!(unit is Trap && ((Trap)unit).TrapProperty.durability <= 0))
            {
                bool critical = IsCritical(attackProp);
                DamageEffectManager.Instance.Create(damage, transform.position, critical ? Color.red : Color.white);

                if (critical)
                {
                    // The critical effect sits at half the scaled model height; with height 10 and
                    // model scale y 2 it plays 10 units above the unit's position.
                    PlayEffect("Critical", new Vector3(0f, unit.Property.height * model.transform.localScale.y * 0.5f, 0));
                }
            }
        }

        /// <summary>
        /// If Cleanup has already run (isDead), healing revives the view by reactivating it and
        /// forcing the idle state, and no heal number is shown; otherwise a green number with the
        /// healed amount appears.
        /// </summary>
        public void Heal(Unit healer, AttackProperty attackProp, int point, int prevHp)
        {
            if (isDead)
            {
                isDead = false;
                gameObject.SetActive(true);
                animator.Play("Base Layer.idle");
            }
            else
            {
                DamageEffectManager.Instance.Create(point, transform.position, Color.green);
            }
        }

        /// <summary>
        /// 条件付加時の処理
        /// </summary>
        /// <param name="kind"></param>
        public void OnAddCondition(ConditionKind kind)
        {
            // Stat debuffs play a one-shot sound and effect at the unit's position each time they
            // are added. Poison, Fire, Paralysis and Ice start an attached effect that
            // PlayConditionEffect keeps to one per kind until it is removed. Any other kind does
            // nothing here.
            switch (kind)
            {
                // パワーダウン
                case ConditionKind.AtkDebuff:
                    SoundManager.Instance.PlaySE("AtkDowned");
                    PlayEffect("AtkDowned", Vector3.zero);
                    break;

                // ディフェンスダウン
                case ConditionKind.DefDebuff:
                    SoundManager.Instance.PlaySE("DefDowned");
                    PlayEffect("DefDowned", Vector3.zero);
                    break;

                // マジックダウン
                case ConditionKind.MDefDebuff:
                    SoundManager.Instance.PlaySE("MagDowned");
                    PlayEffect("MagDowned", Vector3.zero);
                    break;

                // スピードダウン
                case ConditionKind.SpeedDebuff:
                    SoundManager.Instance.PlaySE("SpdDowned");
                    PlayEffect("SpdDowned", Vector3.zero);
                    break;

                // 毒
                case ConditionKind.Poison:
                    PlayConditionEffect(kind, "Poisoned", HitEffectPosition.Head);
                    break;

                // 炎上
                case ConditionKind.Fire:
                    PlayConditionEffect(kind, "Fire", HitEffectPosition.Unit);
                    break;

                // しびれ
                case ConditionKind.Paralysis:
                    PlayConditionEffect(kind, "Paralyzed", HitEffectPosition.Unit);
                    break;

                // 氷
                case ConditionKind.Ice:
                    PlayConditionEffect(kind, "Ice", HitEffectPosition.Unit);
                    break;
            }
        }

        /// <summary>
        /// 条件除去時の処理
        /// </summary>
        /// <param name="mask"></param>
        public void OnRemoveCondition(ConditionMask mask)
        {
            // Bit i of the mask stands for ConditionKind i, and every one of the 32 bits is
            // tested; a mask of binary 101 stops the effects of kinds 0 and 2. Kinds without a
            // running effect are ignored by StopConditionEffect.
            for (int i = 0; i < 32; i++)
            {
                if ((mask & (ConditionMask)(1 << i)) != 0)
                {
                    ConditionKind kind = (ConditionKind)i;

                    StopConditionEffect(kind);
                }
            }
        }

        /// <summary>
        /// 全ての状態異常効果を停止する
        /// </summary>
        public void StopConditionEffects()
        {
            StopAllConditionEffects();
        }

        /// <summary>
        /// 勝利アニメに切り替える
        /// </summary>
        public void PlayVictoryAnim()
        {
            // Also turns the unit to face Down, which CalcAngle then applies unless the property
            // fixes the direction.
            animator.SetBool("Win", true);
            unit.Direction = Direction.Down;
        }

        /// <summary>
        /// 足元の位置を取得する
        /// </summary>
        public Vector3 GetFootPosition()
        {
            // Ground level: the world position with y forced to 0.
            Vector3 pos = transform.position;
            pos.y = 0f;

            return pos;
        }

        /// <summary>
        /// 頭の位置を取得する
        /// </summary>
        public Vector3 GetHeadPosition()
        {
            Vector3 pos = transform.position;
            // y is set to the scaled model height rather than added to the current y; with height
            // 10 and scale y 1.5 the head sits at y 15. Needs a loaded model.
            pos.y = unit.Property.height * model.transform.localScale.y;

            return pos;
        }

        /// <summary>
        /// 中心の位置を取得する
        /// </summary>
        public Vector3 GetCenterPosition()
        {
            Vector3 pos = transform.position;
            pos.y = unit.Property.height * model.transform.localScale.y / 2f;

            return pos;
        }

        /// <summary>
        /// 正面の位置を取得する
        /// </summary>
        public Vector3 GetFrontPosition(float distance = 12.8f)
        {
            // The direction unit vector is stretched on x and z separately by distance times the
            // model scale; facing Right with the default 12.8 and scale x 2 puts the point 25.6 to
            // the right of the center position.
            Vector3 pos = GetCenterPosition();
            Vector3 frontVec = DirectionToUnitVector(unit.Direction);

            frontVec.x *= (distance * model.transform.localScale.x);
            frontVec.z *= (distance * model.transform.localScale.z);

            return (pos + frontVec);
        }

        /// <summary>
        /// Releases any previous binding first: an enemy's Activated handler is removed, the old
        /// unit's view is cleared, and the old property symbol is kept for comparison. That release
        /// happens before the ownerScene check, so a thrown exception leaves this view with no
        /// unit.
        /// </summary>
        private IAction Setup(Scene ownerScene, Unit unit, UnitProperty prop)
        {
            string oldSymbol = null;

            isDead = false;
            currentAttack = null;
            condEffects = new Dictionary<ConditionKind, Effect>();

            if (this.unit != null)
            {
                if (this.unit is Enemy) { ((Enemy)this.unit).Activated -= OnEnemyActivated; }
                this.unit.SetView(null);
                oldSymbol = this.prop.symbol;
                this.unit = null;
                this.prop = null;
            }
            else if (this.prop != null)
            {
                oldSymbol = this.prop.symbol;
                this.prop = null;
            }

            this.ownerScene = ownerScene;

            if (this.ownerScene == null)
            {
                throw new ArgumentException("ownerScene");
            }

            this.unit = unit;
            this.prop = prop;

            if (unit != null)
            {
                unit.SetView(this);
            }

            // Same symbol as before means the loaded model and controller fit the new property, so
            // they are reused and the returned action is Nop. On a first setup oldSymbol is null,
            // so a model is always loaded.
            if (prop.symbol == oldSymbol)
            {
                Reinitialize();

                return Nop.Instance;
            }

            // The animator lives on the anim node that also parents the model, so destroying it
            // removes the old model too; clearing the references lets the Until below wait for the
            // new one.
            if (animator != null)
            {
                Destroy(animator.gameObject);
                animator = null;
                unitAnim = null;
                model = null;
            }

            // The coroutine loads and builds the new model; the returned Until checks for model to
            // become non-null, which SetupProcess assigns once both assets have loaded.
            new CoroutineProcessor(SetupProcess(prop));

            return new Until(() => model != null);
        }

        /// <summary>
        /// Does nothing until a unit is bound and the model loaded, and nothing while dead. Trap
        /// building runs first because it toggles model visibility; if UpdateAnimation detects the
        /// dead state and calls Cleanup, the later steps return early through their own inactive
        /// and isDead checks.
        /// </summary>
        private void Update()
        {
            if (unit == null || model == null)
            {
                return;
            }

            if (isDead)
            {
                return;
            }

            UpdateTrapBuilding();
            UpdateAnimation();
            UpdateColor();
            UpdateTransform();
        }

        /// <summary>
        /// トラップ設置進捗の更新
        /// </summary>
        private void UpdateTrapBuilding()
        {
            // The model is hidden while the trap is under construction. The gauge is created on
            // the first building frame, and when building ends it is destroyed and the
            // TrapInstalled effect plays once.
            bool isBuilding = IsTrapBuilding();
            model.SetActive(!isBuilding);

            if (isBuilding && trapBuildGauge == null)
            {
                GameObject gaugePrefab = GameView.Instance.TrapBuildGaugePrefab;
                GameObject gaugeObj = GameView.Instance.GameObjectCache.Instantiate(ownerScene, gaugePrefab, gameObject);
                trapBuildGauge = gaugeObj.GetComponent<TrapBuildGauge>();
            }
            else if (trapBuildGauge != null && !isBuilding)
            {
                GameView.Instance.GameObjectCache.DestroyInstance(trapBuildGauge.gameObject);
                trapBuildGauge = null;

                PlayEffect("TrapInstalled", Vector3.zero);  // 完成エフェクト
            }

            if (isBuilding && trapBuildGauge != null)
            {
                Trap trap = (Trap)unit;
                // The float cast avoids integer division; progress 30 against a cost of 120 shows
                // 0.25.
                trapBuildGauge.Value = (float)trap.BuildingProgress / trap.TrapProperty.cost;
            }
        }

        /// <summary>
        /// アニメーションの更新
        /// </summary>
        private void UpdateAnimation()
        {
            // Mirrors the unit's walking and condition flags into animator bools every frame. Bind
            // covers both Binding and PitIn, and Pinch applies only to Princess units.
            if (animator == null || !animator.gameObject.activeInHierarchy)
            {
                return;
            }

            AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
            ConditionMask mask = unit.Conditions.ActiveMask;
            animator.SetBool("Walk", unit.IsWalking);
            animator.SetBool("Pinch", unit is Princess ? unit.IsPinch : false);
            animator.SetBool("Paralyze", (mask & ConditionMask.Paralysis) != 0);
            animator.SetBool("Bind", (mask & (ConditionMask.Binding | ConditionMask.PitIn)) != 0);
            animator.SetBool("Stone", (mask & ConditionMask.Stone) != 0);
            animator.SetBool("Ice", (mask & ConditionMask.Ice) != 0);

            // Reaching the dead state is what finally retires the view; Defeat set in Damage leads
            // the animator there.
            if (info.IsName("Base Layer.dead"))
            {
                isDead = true;
                Cleanup();
            }
        }

        /// <summary>
        /// 色の更新
        /// </summary>
        private void UpdateColor()
        {
            // Cycles the tint through the active conditions. Each one holds for one second of
            // unscaled time, and during its last quarter second the colors blend toward the next
            // one.
            if (unitAnim == null || !unitAnim.gameObject.activeInHierarchy)
            {
                return;
            }

            ConditionMask mask = unit.Conditions.ActiveMask;
            // Conditions whose bits fall inside 0xF8 never tint the unit; the same mask is applied
            // in GetNextCondition so both agree on which kinds take part.
            mask &= ~(ConditionMask)0xF8;

            if (mask == 0)
            {
                // 状態異常効果なし
                currentCond = null;

                unitAnim.Color = Color.white;
                unitAnim.EmissionColor = Color.white;
                unitAnim.EmissionScale = 0f;
            }
            else
            {
                // 状態異常効果あり

                if (currentCond == null)
                {
                    // 初期化されていない場合は発動順で最初の状態異常を選ぶ
                    currentCond = GetNextCondition(null);
                }

                // With only one tinting condition active, nextCond equals currentCond, so the
                // blend changes nothing and only the brightness pulse below is visible.
                ConditionKind nextCond = GetNextCondition(currentCond);
                float lerpCoefficient = 0f;

                condColorTimer += Time.unscaledDeltaTime;

                if (condColorTimer >= 1f)
                {
                    currentCond = nextCond;
                    condColorTimer = 0f;
                }
                else if (condColorTimer >= 0.75f)
                {
                    // Maps the last quarter second onto 0..1; at timer 0.875 the blend toward the
                    // next condition is 0.5.
                    lerpCoefficient = (condColorTimer - 0.75f) / 0.25f;
                }

                ConditionColor.ColorSet currColor = ConditionColor.Table[(int)currentCond];
                ConditionColor.ColorSet nextColor = ConditionColor.Table[(int)nextCond];

                Color unitColor = InterpolationAlgorithms.ColorLerp(currColor.color, nextColor.color, lerpCoefficient);
                Color emissionColor = InterpolationAlgorithms.ColorLerp(currColor.emissionColor, nextColor.emissionColor, lerpCoefficient);
                float emissionScale = InterpolationAlgorithms.FloatLerp(currColor.emissionScale, nextColor.emissionScale, lerpCoefficient);

                // Brightness follows a triangle over the one-second cycle: it rises from 0 to 1 up
                // to 0.5 s and falls back to 0 at 1 s.
                float brightRate = condColorTimer;

                if (brightRate < 0.5f)
                {
                    brightRate /= 0.5f;
                }
                else
                {
                    brightRate = 1f - (brightRate - 0.5f) / 0.5f;
                }

                // Remapped to 0.5..1 so the tint never fades fully to white; at timer 0.25 the
                // rate is 0.5 and becomes 0.75.
                brightRate = brightRate * 0.5f + 0.5f;

                unitColor = InterpolationAlgorithms.ColorLerp(Color.white, unitColor, brightRate);
                emissionScale = InterpolationAlgorithms.FloatLerp(0f, emissionScale, brightRate);

                unitAnim.Color = unitColor;
                unitAnim.EmissionColor = emissionColor;
                unitAnim.EmissionScale = emissionScale;
            }
        }

        /// <summary>
        /// トランスフォームの更新
        /// </summary>
        private void UpdateTransform()
        {
            // Position comes from the unit's cell, yaw from its facing, and uniform scale from
            // unit.Scale times Unit.BaseScale. The scale goes on the model child, not on this
            // object, so height based offsets elsewhere read model.transform.localScale.
            if (unit == null || model == null || isDead)
            {
                return;
            }

            Vector3 pos;

            if (!ignoreLocation)
            {
                pos = CalcPosition();
                transform.localPosition = pos;
            }

            float angle = CalcAngle();
            transform.localRotation = Quaternion.Euler(0, angle, 0);

            float scale = unit.Scale * Unit.BaseScale;
            model.transform.localScale = new Vector3(scale, scale, scale);
        }

        /// <summary>
        /// 次の付加効果を取得する
        /// </summary>
        private ConditionKind GetNextCondition(ConditionKind? kind)
        {
            // Starts one past the given kind and walks the 17 kinds cyclically, returning the
            // first one active after masking. From kind 3 with kinds 1 and 5 active it returns 5,
            // and from 5 it wraps around to 1. With null it starts from the default value, so kind
            // 0 is checked last. Throws if none of the 17 is active.
            ConditionMask mask = unit.Conditions.ActiveMask;
            mask &= ~(ConditionMask)0xF8;
            int condKindCount = 17;
            ConditionKind nextCond = kind == null ? default(ConditionKind) : kind.Value;

            for (int i = 0; i < condKindCount; i++)
            {
                nextCond = (ConditionKind)(((int)nextCond + 1) % condKindCount);

                if ((mask & (ConditionMask)(1 << (int)nextCond)) != 0)
                {
                    return nextCond;
                }
            }

            throw new InvalidOperationException("!?");
        }

        /// <summary>
        /// 位置の計算
        /// </summary>
        private Vector3 CalcPosition()
        {
            // A standing unit snaps to its cell; a walking unit is placed between its cell and the
            // neighbouring cell in its facing direction according to unit.PositionOffset.
            float offset = 0;
            Vector3 basePos = GameView.LocationToWorldPosition(unit.Location, 0);

            if (!unit.IsWalking)
            {
                // int型にキャストした理由はベースマップの位置とユニットの位置を合わせるため
                // float型のままだとベースマップとユニットとの位置に誤差が出る
                return new Vector3((int)basePos.x, 0, (int)(basePos.z + offset));
            }

            Location nextLoc = Location.AddDirection(unit.Location, unit.Direction);
            Vector3 nextPos = GameView.LocationToWorldPosition(nextLoc, 0);
            Vector3 pos = InterpolatePosition(basePos, nextPos, unit.PositionOffset);

            return new Vector3(pos.x, 0, pos.z + offset);
        }

        /// <summary>
        /// 位置を補間する
        /// </summary>
        /// <param name="basePos">ベース位置</param>
        /// <param name="nextPos">目標位置</param>
        /// <param name="posOffset">位置の進捗（-0.5～0.5）</param>
        private Vector3 InterpolatePosition(Vector3 basePos, Vector3 nextPos, float posOffset)
        {
            // With quick centering on, the unit stays on its cell while the offset is within ±0.45
            // and moves only in the outer 0.05 on each side. An offset of 0.475 gives t = 0.25 and
            // 0.5 gives t = 0.5; -0.475 gives -0.25 and -0.5 gives -0.5.
            bool enableQuickCenter = true;

            if (!enableQuickCenter)
            {
                return InterpolationAlgorithms.Vector3Lerp(basePos, nextPos, posOffset);
            }

            const float margin = 0.45f;

            if (posOffset < -margin)
            {
                return InterpolationAlgorithms.Vector3Lerp(basePos, nextPos, (posOffset + margin) / (0.5f - margin) * 0.5f);
            }
            else if (posOffset > margin)
            {
                return InterpolationAlgorithms.Vector3Lerp(basePos, nextPos, (posOffset - margin) / (0.5f - margin) * 0.5f);
            }

            return basePos;
        }

        /// <summary>
        /// 角度の計算
        /// </summary>
        private float CalcAngle()
        {
            if (unit.Property.fixDir)
            {
                return 0f;
            }

            return DirectionToAngle(unit.Direction);
        }

        /// <summary>
        /// 方向を角度に変換
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        private float DirectionToAngle(Direction dir)
        {
            // A quarter turn per enum step, starting one step in: value 0 gives 90 degrees and
            // value 3 gives 360.
            return (float)(90f * ((int)dir + 1));
        }

        /// <summary>
        /// 方向を単位ベクトルに変換
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        private Vector3 DirectionToUnitVector(Direction dir)
        {
            // Maps the four directions onto the XZ ground plane; any other value throws.
            switch (dir)
            {
                case Direction.Left:
                    return Vector3.left;

                case Direction.Up:
                    return Vector3.forward;

                case Direction.Right:
                    return Vector3.right;

                case Direction.Down:
                    return Vector3.back;

                default:
                    throw new ArgumentException("dir");
            }
        }

        /// <summary>
        /// 単発エフェクトを再生する
        /// </summary>
        /// <param name="name"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private Effect PlayEffect(string name, Vector3 offset)
        {
            // Plays unparented at a world position, so the effect stays where it started and does
            // not follow the unit.
            return EffectManager.Instance.Play(ownerScene, name, transform.position + offset, null);
        }

        /// <summary>
        /// 単発エフェクトを親オブジェクトありで再生する（親オブジェクトの座標が基準になる）
        /// </summary>
        /// <param name="name"></param>
        /// <param name="localPos"></param>
        /// <returns></returns>
        private Effect PlayAttachEffect(string name, Vector3 localPos)
        {
            // Parents the effect to this object, so localPos is relative to it and the effect
            // moves with the unit.
            return EffectManager.Instance.Play(ownerScene, name, localPos, this.gameObject);
        }

        /// <summary>
        /// クリティカルかどうかを取得する
        /// </summary>
        /// <param name="attackProp"></param>
        /// <returns></returns>
        private bool IsCritical(AttackProperty attackProp)
        {
            // A missing attack is never critical; otherwise a special effect rate above 100 from
            // DamageCalculator counts as a critical hit.
            if (attackProp == null)
            {
                return false;
            }

            float rate = DamageCalculator.CalcSpecialEffectRate(attackProp, unit);

            return rate > 100;
        }

        #region EVENT

        /// <summary>
        /// Counterpart of ExtraAttack: ends the GameView extra attack, re-enables input and returns
        /// the animator to scaled time.
        /// </summary>
        public void OnExtraAttackFinished()
        {
            GameView.Instance.EndExtraAttack();

            GameManager.Instance.InputEnable = true;
            animator.updateMode = AnimatorUpdateMode.Normal;
        }

        /// <summary>
        /// Enemies are kept hidden after setup until they activate; the transform is refreshed at
        /// once so the first visible frame shows the current cell.
        /// </summary>
        private void OnEnemyActivated(Enemy enemy)
        {
            gameObject.SetActive(true);

            UpdateTransform();
        }

        #endregion

        private bool IsTrapBuilding()
        {
            return unit is Trap && ((Trap)unit).IsBuilding;
        }

        private Effect PlayConditionEffect(ConditionKind kind, string effectName, HitEffectPosition pos)
        {
            // Only one effect per kind: a repeat add returns null without playing anything. Cell
            // and Foot play at the base, Head at the full scaled height and Unit at half of it.
            if (condEffects.ContainsKey(kind))
            {
                return null;
            }

            Vector3 offset;

            switch (pos)
            {
                case HitEffectPosition.Cell:
                case HitEffectPosition.Foot:
                    offset = Vector3.zero;
                    break;

                case HitEffectPosition.Head:
                    offset = new Vector3(0f, unit.Property.height * model.transform.localScale.y, 0);
                    break;

                case HitEffectPosition.Unit:
                    offset = new Vector3(0f, unit.Property.height * model.transform.localScale.y * 0.5f, 0);
                    break;

                default:
                    throw new ArgumentException("pos");
            }

            Effect eff = PlayAttachEffect(effectName, offset);    // Effect親子付け

            condEffects.Add(kind, eff);
            return eff;
        }

        /// <summary>
        /// The effect is unparented first, keeping its world position, so it is neither moved nor
        /// deactivated with this object while it stops. An entry whose effect object is gone is
        /// still removed.
        /// </summary>
        private void StopConditionEffect(ConditionKind kind)
        {
            Effect eff;

            if (condEffects.TryGetValue(kind, out eff))
            {
                if (eff.GameObject != null)
                {
                    eff.GameObject.transform.SetParent(null, true);
                    eff.Stop();
                }

                condEffects.Remove(kind);
            }
        }

        /// <summary>
        /// The dictionary is cleared after the loop rather than modified inside the foreach.
        /// </summary>
        private void StopAllConditionEffects()
        {
            foreach (Effect eff in condEffects.Values)
            {
                if (eff.GameObject == null)
                {
                    continue;
                }

                eff.GameObject.transform.SetParent(null, true);
                eff.Stop();
            }

            condEffects.Clear();
        }

        /// <summary>
        /// セットアップ処理
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        private IEnumerable<IAction> SetupProcess(UnitProperty prop)
        {
            // Both assets come from the "units" bundle, model prefab first and then the
            // controller, each awaited in turn. The anim node is created under this object and the
            // model under the anim node, so one Destroy in Setup removes both.
            string modelAssetBundleName = "units";
            string animAssetBundleName = "units";

            IAction<GameObject> modelLoading = ownerScene.LoadAsset<GameObject>(modelAssetBundleName, prop.model);

            yield return modelLoading;

            GameObject modelPrefab = modelLoading.Result;

            IAction<AnimatorOverrideController> animLoading = ownerScene.LoadAsset<AnimatorOverrideController>(animAssetBundleName, prop.animCtrl);

            yield return animLoading;

            AnimatorOverrideController animCtrl = animLoading.Result;

            {
                GameObject animNode = ownerScene.InstantiateGameObject(GameView.Instance.AnimObjPrefab, gameObject, "animObj");
                unitAnim = animNode.GetComponent<UnitAnimation>();

                model = ownerScene.InstantiateGameObject(modelPrefab, animNode, null);

                animator = animNode.GetComponent<Animator>();
                animator.runtimeAnimatorController = animCtrl;
                animator.enabled = true;

                // Covers every mesh renderer under this object, including the freshly created
                // model.
                foreach (MeshRenderer r in GetComponentsInChildren<MeshRenderer>())
                {
                    r.receiveShadows = false;
                }

                // With no unit the object stays hidden; an enemy also starts hidden and is shown
                // by OnEnemyActivated.
                if (unit == null)
                {
                    gameObject.SetActive(false);
                }
                else if (unit is Enemy)
                {
                    Enemy enemy = (Enemy)unit;
                    enemy.Activated += OnEnemyActivated;

                    gameObject.SetActive(false);
                }

                UpdateTransform();
            }
        }

        /// <summary>
        /// Used when the model is reused. It restarts the idle state and applies the same
        /// visibility rules as SetupProcess, re-subscribing the Activated handler that Setup
        /// removed.
        /// </summary>
        private void Reinitialize()
        {
            animator.Play("Base Layer.idle");

            if (unit == null)
            {
                gameObject.SetActive(false);
            }
            else if (unit is Enemy)
            {
                Enemy enemy = (Enemy)unit;
                enemy.Activated += OnEnemyActivated;

                gameObject.SetActive(false);
            }

            UpdateTransform();
        }

        /// <summary>
        /// Retires the view: condition effects are detached and stopped, the gauge is returned to
        /// the cache, colors and transform are reset, and the object is marked dead and hidden.
        /// Heal can bring it back; a new Setup rebinds it.
        /// </summary>
        public void Cleanup()
        {
            StopAllConditionEffects();

            if (trapBuildGauge != null)
            {
                GameView.Instance.GameObjectCache.DestroyInstance(trapBuildGauge.gameObject);
                trapBuildGauge = null;
            }

            unitAnim.Reset();
            transform.localPosition = Vector3.zero;
            transform.localScale = Vector3.one;
            transform.localRotation = Quaternion.identity;

            currentCond = null;
            condColorTimer = 0f;
            currentAttack = null;

            isDead = true;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Class name followed by the unit's property symbol, or "(null)" when there is no unit or
        /// property.
        /// </summary>
        public override string ToString()
        {
            UnitProperty prop = unit == null ? null : unit.Property;
            var propName = prop == null ? "(null)" : prop.symbol;

            return GetType().Name + ": " + propName;
        }
    }
}
