/*
 * Drives one attack from launch to resolution. Play stores the attack parameters, plays the launch
 * sound, runs the setup routine for the trajectory kind, and stores the matching per-frame routine
 * in updater. Update calls that routine each frame until isFinished is set. Each routine moves the
 * object and, on reaching a target cell, its range limit or the end of its timer, calls the
 * location-based Attack. That Attack collects the targets and applies damage, healing, drain and
 * extra effects through the per-unit Attack. EndAttack sets isFinished, which stops updates and is
 * what IsFinished reports to the IAction caller.
 */
using Priratix;
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Forest
{
    /// <summary>
    /// 攻撃エフェクト(攻撃軌道データ)
    /// </summary>
    public class AttackEffect : MonoBehaviour, IAction
    {
        /// <summary>
        /// この距離を超えて移動することがないよう、
        /// 1フレームあたりの移動速度を制限する、
        /// アルゴリズムの不具合を回避するためのもの.
        /// </summary>
        const float PositionDeltaLimit = 15.2f;

        /// <summary>
        /// Parameters captured by Play. The trajectory routines and both Attack overloads read
        /// them, and nothing else in the class changes them afterwards.
        /// </summary>
        Unit attacker;
        Priratix.Location targetLoc;
        AttackProperty prop;
        float damageRate;
        bool extraFinal;
        /// <summary>
        /// When set, this replaces the calculated damage for every target. It still goes through
        /// the sign test, so a negative value heals.
        /// </summary>
        int? fixedDamage;
        bool isCounter;

        /// <summary>
        /// Per-frame routine chosen by Play from the trajectory kind. It is null for None, which
        /// resolves at once inside Play.
        /// </summary>
        Action updater;

        /// <summary>
        /// Null except for Penetrate. When present, units already struck are stored as keys and
        /// skipped on later hits, so each unit is hit at most once per flight. Only the keys are
        /// read; the stored value is always 1.
        /// </summary>
        Dictionary<Unit, float> memo; // 貫通攻撃において、主キーがダメージ記録になっている
        bool isFinished;

        /// <summary>
        /// Start and aim points of the flight. The update routines measure progress and range from
        /// beginPos.
        /// </summary>
        Vector3 beginPos;
        Vector3 endPos;

        /// <summary>
        /// World units per second; it is applied scaled by Time.deltaTime each frame.
        /// </summary>
        Vector3 velocity;
        /// <summary>
        /// Seconds left before Put or All resolves, taken from prop.cookie.
        /// </summary>
        float timer;

        /// <summary>
        /// 攻撃ビジュアル再生を開始します.
        /// </summary>
        public IAction Play(Unit attacker, Priratix.Location targetLoc, AttackProperty attackProp, float damageRate = 1.0f, bool extraFinal = false, int? fixedDamage = null, bool isCounter = false)
        {
            // Every field, including memo and isFinished, is reset here, so nothing from an
            // earlier Play on this instance carries over.
            this.attacker = attacker;
            this.targetLoc = targetLoc;
            prop = attackProp;
            this.damageRate = damageRate;
            this.extraFinal = extraFinal;
            this.fixedDamage = fixedDamage;
            this.isCounter = isCounter;

            this.memo = null;
            this.isFinished = false;

            if(!string.IsNullOrEmpty(attackProp.se))
            {
                SoundManager.Instance.PlaySE(attackProp.se);
            }

            switch (attackProp.trajectory)
            {
                // None resolves inside Play itself, so IsFinished is already true when Play
                // returns.
                case AttackTrajectory.None:
                    Setup_None();
                    updater = null;
                    break;

                case AttackTrajectory.Linear:
                    Setup_Linear();
                    updater = Update_Linear;
                    break;

                case AttackTrajectory.Arch:
                    Setup_Arch();
                    updater = Update_Arch;
                    break;

                case AttackTrajectory.Bolt:
                    Setup_Bolt();
                    updater = Update_Bolt;
                    break;

                case AttackTrajectory.Put:
                    Setup_Put();
                    updater = Update_Put;
                    break;

                case AttackTrajectory.Penetrate:
                    Setup_Penetrate();
                    updater = Update_Penetrate;
                    break;

                case AttackTrajectory.LinearFix:
                    Setup_LinearFix();
                    updater = Update_LinearFix;
                    break;

                case AttackTrajectory.ArchFix:
                    Setup_ArchFix();
                    updater = Update_ArchFix;
                    break;

                case AttackTrajectory.All:
                    Setup_All();
                    updater = Update_All;
                    break;

            }

            // Returns itself so callers can wait on it as an IAction.
            return this;
        }

        #region IAction

        public bool IsFinished
        {
            get { return isFinished; }
        }

        #endregion

        void Update()
        {
            // Once finished, no routine runs again even though updater is still set.
            if (isFinished) { return; }
            if (updater != null) { updater(); }
        }




        #region 攻撃軌道

        /// <summary>
        /// [None] ビジュアルなしで攻撃を確定させます
        /// </summary>
        void Setup_None()
        {
            Attack(targetLoc, true);
        }


        /// <summary>
        /// [Linear] 直線軌道の初期化処理
        /// </summary>
        void Setup_Linear()
        {
            // speed is in cells per second: speed 2 with a cell size of 10 gives a velocity of 20
            // world units per second.
            float len = prop.speed * GameView.CellSize;
            this.beginPos = CalcUnitFrontPosition(attacker);
            this.endPos = CalcUnitPosition(targetLoc);
            this.velocity = Vector3.Normalize(endPos - beginPos) * len;
            // Converts the flight direction to a yaw around Y. Flying along +X gives atan2 of 0
            // and a yaw of 270 degrees; flying along +Z gives 90 and a yaw of 180.
            float angle = 270f - Mathf.Atan2(velocity.z, velocity.x) * Mathf.Rad2Deg;
            this.transform.localRotation = Quaternion.Euler(0, angle, 0);
            this.transform.localPosition = this.beginPos;
        }

        /// <summary>
        /// [Linear] 直線軌道の更新処理
        /// </summary>
        void Update_Linear()
        {
            // cookie is the range in cells. The shot misses once it is that far from beginPos.
            float len = prop.cookie * GameView.CellSize;

            Vector3 delta = this.velocity * Time.deltaTime;
            // Caps one frame's step at PositionDeltaLimit. A velocity of 300 over a 0.1 second
            // frame would move 30 units and is cut to 15.2.
            if (delta.sqrMagnitude >= PositionDeltaLimit * PositionDeltaLimit)
            {
                delta = Vector3.Normalize(delta) * PositionDeltaLimit;
            }
            this.transform.localPosition += delta;

            // Hit testing uses the cell under the projectile, not physics collision.
            Priratix.Location loc = GameView.WorldPositionToLocation(this.transform.localPosition);

            // 到達。
            if (GameManager.Instance.GetUnitsByLocation(loc).Any(u => attacker.TestAttackTarget(u)))
            {
                // The first cell holding any unit the attacker may target ends the attack there.
                Attack(loc, true);
            }
            else if ((this.transform.localPosition - this.beginPos).sqrMagnitude >= len * len)
            {
                // Out of range with no target crossed, so the attack ends without touching any
                // unit.
                Miss();
            }
        }


        /// <summary>
        /// [Arch] 弓なり軌道の初期化処理
        /// </summary>
        void Setup_Arch()
        {
            Setup_Linear();
            // Flattens the aim point to the launch height after Setup_Linear has already set the
            // velocity from the unflattened point. Update_Arch then computes its length and peak
            // from the flattened pair.
            this.endPos.y = this.beginPos.y;
        }

        /// <summary>
        /// [Arch] 弓なり軌道の更新処理
        /// </summary>
        void Update_Arch()
        {
            // 良い数式が思いつかない…
            float cell_length = (this.endPos - this.beginPos).magnitude / GameView.CellSize;
            // Peak height grows with distance and approaches 2.5 cells. One cell away gives -2 +
            // 2.5 = 0.5 cells; three cells gives -1 + 2.5 = 1.5 cells.
            float top = -4 * GameView.CellSize / (cell_length + 1) + 2.5f * GameView.CellSize; // なんとなく

            Vector3 delta = this.velocity * Time.deltaTime;
            if (delta.sqrMagnitude >= PositionDeltaLimit * PositionDeltaLimit)
            {
                delta = Vector3.Normalize(delta) * PositionDeltaLimit;
            }
            this.transform.localPosition += delta;

            // Progress is measured on the horizontal plane only, so the height written below does
            // not feed back into it.
            Vector3 v1 = this.endPos - this.beginPos;
            Vector3 v2 = this.transform.localPosition - this.beginPos;
            v1.y = v2.y = 0;
            float d1 = v1.magnitude; // 水平投影される視界
            float d2 = v2.magnitude; // 水平投影される視界
            float ratio = d2 / d1;
            // FloatDecel receives twice the horizontal progress, so that argument reaches 1
            // halfway along the flight. Its result is added to the launch height.
            float y = Priratix.InterpolationAlgorithms.FloatDecel(0, top, ratio * 2);
            this.transform.localPosition = new Vector3(this.transform.localPosition.x, y + this.beginPos.y, this.transform.localPosition.z);

            Priratix.Location loc = GameView.WorldPositionToLocation(this.transform.localPosition);

            // 命中
            if (GameManager.Instance.GetUnitsByLocation(loc).Any(u => attacker.TestAttackTarget(u)))
            {
                // A targetable unit under the arc ends the attack early.
                Attack(loc, true);
            }
            // 着弾
            else if (ratio >= 1f)
            {
                // Reaching the full horizontal distance lands the shot on the current cell and
                // hits whatever is there. Linear instead misses at its range limit.
                Attack(loc, true);
            }

        }

        /// <summary>
        /// [Bolt] 雷撃の初期化処理
        /// </summary>
        void Setup_Bolt()
        {
            float len = prop.speed * GameView.CellSize;
            // The bolt starts 100 units from the target. The offset is tilted by cookie degrees
            // about Z, then turned about Y to the attacker's facing, with up to 15 degrees of
            // random jitter either way.
            Vector3 delta = new Vector3(100, 0, 0);
            // Each Direction step is read as a quarter turn of 90 degrees.
            float angle = 90 * (int)attacker.Direction; // 右90度   
            delta = Quaternion.AngleAxis(prop.cookie, Vector3.forward) * delta;
            delta = Quaternion.AngleAxis(angle + UnityEngine.Random.Range(-15f, 15f), Vector3.up) * delta; // right
            this.endPos = CalcUnitPosition(targetLoc);
            // The bolt begins at the offset point and flies back toward the target.
            this.beginPos = this.endPos + delta;
            this.velocity = Vector3.Normalize(endPos - beginPos) * len;
            this.transform.localPosition = this.beginPos;
            this.transform.LookAt(this.beginPos + delta);
        }

        /// <summary>
        /// [Bolt] 雷撃の更新処理
        /// </summary>
        void Update_Bolt()
        {
            // This step has no per-frame cap and no hit test on the way; only arrival matters.
            this.transform.localPosition += this.velocity * Time.deltaTime;

            Vector3 v1 = this.endPos - this.beginPos;
            Vector3 v2 = this.transform.localPosition - this.beginPos;

            float d1 = v1.magnitude; // 水平投影される視界
            float d2 = v2.magnitude; // 水平投影される視界
            // Uses the full 3D distance. A ratio of 1 means the bolt has covered the distance to
            // the target, and the hit lands on the cell it is over.
            float ratio = d2 / d1;

            // 着弾
            if (ratio >= 1)
            {
                Priratix.Location loc = GameView.WorldPositionToLocation(this.transform.localPosition);
                Attack(loc, true);
            }
        }


        /// <summary>
        /// [Put] 特定地点に設置の初期化処理
        /// </summary>
        void Setup_Put()
        {
            // Faces the effect one quarter turn past the attacker's direction, using the same 90
            // degrees per Direction step as Bolt.
            float angle = 90.0f * ((int)attacker.Direction + 1);
            this.transform.localRotation = Quaternion.Euler(0, angle, 0);
            this.transform.localPosition = GameView.LocationToWorldPosition(targetLoc);
            // cookie is the delay in seconds before the placed attack resolves at targetLoc.
            this.timer = prop.cookie;
        }

        /// <summary>
        /// [Put] 特定地点に設置の更新処理
        /// </summary>
        void Update_Put()
        {
            this.timer -= Time.deltaTime;
            if (this.timer <= 0)
            {
                // Uses the original targetLoc, so a unit that moved in during the delay is hit and
                // one that left is not.
                Attack(targetLoc, true);
            }
        }


        /// <summary>
        /// [Penetrate] 貫通攻撃の初期化処理
        /// </summary>
        void Setup_Penetrate()
        {
            // Reuses the Arch setup for positions and velocity, but the update moves in a straight
            // line like Linear.
            this.Setup_Arch();
            // Creating memo is what switches the location-based Attack into hit-once mode.
            this.memo = new Dictionary<Unit, float>();
        }

        /// <summary>
        /// [Penetrate] 貫通攻撃の更新処理
        /// </summary>
        void Update_Penetrate()
        {
            float len = prop.cookie * GameView.CellSize;

            Vector3 delta = this.velocity * Time.deltaTime;
            if (delta.sqrMagnitude >= PositionDeltaLimit * PositionDeltaLimit)
            {
                delta = Vector3.Normalize(delta) * PositionDeltaLimit;
            }
            this.transform.localPosition += delta;

            Priratix.Location loc = GameView.WorldPositionToLocation(this.transform.localPosition);

            // 到達。
            if (GameManager.Instance.GetUnitsByLocation(loc).Any(u => attacker.TestAttackTarget(u)))
            {
                // finish is false, so the projectile keeps flying through units. memo stops a unit
                // from being hit again on later frames while the projectile is still over its
                // cell.
                Attack(loc, false);
            }
            else if ((this.transform.localPosition - this.beginPos).sqrMagnitude >= len * len)
            {
                // Reaching the cookie range is the only way a penetrating shot ends.
                Miss();
            }
        }

        /// <summary>
        /// [LinearFix] 直線軌道(軌道固定)の初期化処理
        /// </summary>
        void Setup_LinearFix()
        {
            // Same setup as Linear. Only the update differs: it flies to the aim point instead of
            // stopping at the first target.
            this.Setup_Linear();
        }

        /// <summary>
        /// [LinearFix] 直線軌道(軌道固定)の更新処理
        /// </summary>
        void Update_LinearFix()
        {
            // No per-frame cap and no cell checks in flight, so units between the attacker and the
            // aim point are passed over.
            this.transform.localPosition += this.velocity * Time.deltaTime;

            Vector3 v1 = this.endPos - this.beginPos;
            Vector3 v2 = this.transform.localPosition - this.beginPos;
            v1.y = v2.y = 0;

            float d1 = v1.magnitude; // 水平投影された全視界
            float d2 = v2.magnitude; // 水平投影された現在の視界
            float ratio = d2 / d1;
            // 着弾
            if (ratio >= 1)
            {
                Priratix.Location loc = GameView.WorldPositionToLocation(this.transform.localPosition);
                // Resolves at the cell under the projectile once the horizontal distance to the
                // aim point is covered.
                Attack(loc, true);
            }
        }


        /// <summary>
        /// [ArchFix] 弓なり軌道(軌道固定)の初期化処理
        /// </summary>
        void Setup_ArchFix()
        {
            // Same as the Arch setup, with endPos flattened to the launch height.
            this.Setup_Arch();
        }

        /// <summary>
        /// [ArchFix] 弓なり軌道(軌道固定)の更新処理
        /// </summary>
        void Update_ArchFix()
        {
            // 良い数式が思いつかない…
            float cell_length = (this.endPos - this.beginPos).magnitude / GameView.CellSize;
            float top = -4 * GameView.CellSize / (cell_length + 1) + 2.5f * GameView.CellSize; // なんとなく

            // Unlike Update_Arch, the step is not capped and no unit on the way stops the arc; it
            // lands only at ratio 1.
            this.transform.localPosition += this.velocity * Time.deltaTime;

            Vector3 v1 = this.endPos - this.beginPos;
            Vector3 v2 = this.transform.localPosition - this.beginPos;
            v1.y = v2.y = 0;
            float d1 = v1.magnitude; // 水平投影された全視界
            float d2 = v2.magnitude; // 水平投影された現在の視界
            float ratio = d2 / d1;

            {
                float y = Priratix.InterpolationAlgorithms.FloatDecel(0, top, ratio * 2);
                this.transform.localPosition = new Vector3(this.transform.localPosition.x, y + this.beginPos.y, this.transform.localPosition.z);
            }


            // 着弾
            if (ratio >= 1)
            {
                Priratix.Location loc = GameView.WorldPositionToLocation(this.transform.localPosition);
                Attack(loc, true);
            }
        }

        /// <summary>
        /// [All] 画面全体の初期化処理
        /// </summary>
        void Setup_All()
        {
            // Placed at the origin, as this attack is not tied to a cell.
            this.transform.localPosition = Vector3.zero;
            this.timer = prop.cookie;
        }

        /// <summary>
        /// [All] 画面全体の更新処理
        /// </summary>
        void Update_All()
        {
            // Counts down in unscaled time, so changing Time.timeScale does not delay the hit.
            this.timer -= Time.unscaledDeltaTime;
            if (this.timer <= 0)
            {
                // targetLoc is passed, but the All branch in Attack ignores it and takes every
                // targetable active unit.
                Attack(targetLoc, true);
            }
        }

        #endregion 攻撃軌道


        /// <summary>
        /// ユニットの「胸毛」あたりのワールド座標を計算して返します
        /// </summary>
        Vector3 CalcUnitFrontPosition(Unit unit)
        {
            var view = unit.View;
            // 4.8 is the distance handed to the view's front-position lookup; the Linear, Arch and
            // Penetrate shots start from that point.
            Vector3 v = view.GetFrontPosition(4.8f);
            return v;
        }





        /// <summary>
        /// 攻撃を実行します
        /// </summary>
        private void Attack(Priratix.Location location, bool finish = true)
        {
            // Set when at least one target is iterated, even if the per-unit Attack then returns
            // early for an inactive target or a full-HP heal target.
            bool playSE = false;
            IEnumerable<Unit> units;
            if (prop.trajectory != AttackTrajectory.All)
            {
                // Copied into a list so the target query runs once, before any damage or healing
                // is applied.
                units = new List<Unit>(GetTargetUnits(location));
            }
            else
            {
                // 攻撃対象をアクティブリストから全て取得する
                units = new List<Unit>(GameManager.Instance.ActiveUnits.Where(u => attacker.TestAttackTarget(u)));
            }
            if (memo == null)
            {
                // 攻撃を当てる
                foreach (Unit target in units)
                {
                    // playSE is false here, so no target plays its own hit sound. One shared hit
                    // sound plays after the loop instead.
                    Attack(target, false);
                    playSE = true;
                }
            }
            else
            {
                // 攻撃を当てる
                foreach (Unit target in units)
                {
                    // Skips units already struck earlier in the same flight. A unit is recorded
                    // even when the per-unit call returned early.
                    if (memo.ContainsKey(target)) { continue; }
                    Attack(target, false);
                    memo.Add(target, 1);
                    playSE = true;
                }
            }
            if (playSE && !string.IsNullOrEmpty(prop.hitSE))
            {
                SoundManager.Instance.PlaySE(prop.hitSE);
            }
            // Penetrate passes finish as false and keeps flying; every other caller ends the
            // effect here.
            if (finish)
            {
                EndAttack();
            }
        }

        // 個別の攻撃の実行
        private void Attack(Unit target, bool playSE)
        {
            // An inactive target gets no effect, damage or additional effect.
            if (!target.IsActive)
            {
                return;
            }

            // A heal on a unit already at MaxHp is dropped entirely, including its hit effect and
            // any additional effect.
            if (target.Hp >= target.Status.MaxHp)
            {
                if (prop.type == AttackType.Heal || prop.type == AttackType.FixedHeal)
                {
                    return; // 体力が満タンなら回復しても鳴らない
                }
            }
            if (playSE && !string.IsNullOrEmpty(prop.hitSE))
            {
                SoundManager.Instance.PlaySE(prop.hitSE);
            }

            var view = target.View;
            if (!string.IsNullOrEmpty(prop.hitEffect))
            {
                Vector3 effectPos = Vector3.zero;
                // The anchor for the hit effect depends on effectPos. An unknown value throws
                // before any damage is applied.
                switch (prop.effectPos)
                {
                    case HitEffectPosition.Cell:
                        effectPos = GameView.LocationToWorldPosition(target.Location);
                        break;
                    case HitEffectPosition.Foot:
                        effectPos = view.GetFootPosition();
                        break;
                    case HitEffectPosition.Unit:
                        effectPos = view.GetCenterPosition();
                        break;
                    case HitEffectPosition.Head:
                        effectPos = view.GetHeadPosition();
                        break;
                    default:
                        throw new System.InvalidOperationException("エフェクトを焚く位置の指定が不正です.");
                }
                //攻撃エフェクトのセットアップ
                PlayEffect(prop.hitEffect, effectPos);
            }
            // ダメージ計算
            int damage = DamageCalculator.CalcDamage(attacker, target, prop, damageRate);
            // A fixed amount replaces the calculated one. It still passes the sign test below, so
            // a negative fixed value heals.
            if (fixedDamage != null)
                damage = (int)fixedDamage;

            // 追加効果
            if (prop.additional != AttackAdditionalEffect.None)
            {
                // HPDrain heals the attacker instead of affecting the target. Every other
                // additional effect is applied to the target with addCharge as its count.
                if (prop.additional != AttackAdditionalEffect.HPDrain)
                {
                    AffectAdditionalEffect(target, prop.additional, prop.addCharge);
                }
                else
                {
                    // Drain is addCharge percent of damage in integer math, clamped to 1..9999.
                    // 250 damage at 20 gives 50; 3 damage at 20 gives 0 and is raised to 1.
                    // Negative damage also drains 1. The drain is applied before the target takes
                    // its damage.
                    int val = damage * prop.addCharge / 100;
                    val = Priratix.Utility.Clamp(val, 1, 9999);
                    attacker.Heal(attacker, null, val, false);
                }
            }
            // 実際のダメージ処理
            if (damage >= 0)
            {
                // Zero counts as damage, not healing.
                target.Damage(attacker, prop, damage, isCounter);
            }
            else
            {
                // Negative damage heals by its magnitude: -40 heals 40.
                target.Heal(attacker, prop, -damage, false);
            }
        }

        private void Miss()
        {
            // Ends the effect without touching any unit or playing the hit sound.
            EndAttack();
        }


        private void EndAttack()
        {
            // For the last hit of an extra attack, this notifies the attacker's view and then the
            // unit before the effect is marked finished.
            if (extraFinal)
            {
                var avater = attacker.View;
                avater.OnExtraAttackFinished();
                attacker.OnExtraAttackFinished();
            }
            isFinished = true;
        }

        /// <summary>
        /// 場所から攻撃対象ユニットを取り出す
        /// </summary>
        private IEnumerable<Unit> GetTargetUnits(Priratix.Location location)
        {
            // Lazy query; each enumeration asks GameManager again.
            return GameManager.Instance.GetUnitsByLocation(location).Where(u => attacker.TestAttackTarget(u));
        }

        /// <summary>
        /// ユニットの「顔」位置を計算して返します
        /// </summary>
        private Vector3 CalcUnitPosition(Priratix.Location location)
        {
            // Aims at the center of the first targetable unit in the cell.
            var u = GetTargetUnits(location).FirstOrDefault();
            if (u == null)
            {
                Vector3 v = GameView.LocationToWorldPosition(location);
                // With no target there, aims at the cell's world position raised to a height of 6.
                v.y = 6f;
                return v;
            }
            var view = u.View;
            return view.GetCenterPosition();
        }

        private void AffectAdditionalEffect(Unit target, AttackAdditionalEffect effect, int chargeCount)
        {
            target.AffectAdditionalEffect(effect, chargeCount);
        }

        Priratix.Effect PlayEffect(string name, Vector3 pos)
        {
            return EffectManager.Instance.Play(name, pos);
        }
    }

}
