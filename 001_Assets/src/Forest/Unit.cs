/*
 * Base class for the grid units of a battle, whose player zone is the 3×3 block of cells with X
 * and Y from -1 to 1. Each frame, Update advances walking, bingo level, auto attack and conditions
 * in that order. Raw stats come from the property's generation at the current level, and
 * CalculateStatus turns them into the adjusted Status through AdjustStatus. It runs again whenever
 * property, level, location, bingo level or a condition changes. Damage and Heal let the acting
 * unit veto the hit, then clamp HP, trigger counters and raise events. The nested ConditionList
 * keeps one condition slot per kind and calls back into its owner on adds and removals.
 */
#define DEBUG

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Priratix;
using Forest.Conditions;

namespace Forest {
  /// <summary>
  /// 各ユニットの基底クラスとなる汎用ユニットです.
  /// </summary>
  public abstract class Unit {
    #region フィールド

    /// <summary>
    /// Presentation object for this unit. Attack, ExtraAttack and BuildTrap return false while it
    /// is null, and Delete does nothing.
    /// </summary>
    private IUnitView view;
    private UnitProperty prop;
    /// <summary>
    /// Grid cell of the unit. It is written only through SetLocation, so every move recalculates
    /// status and raises LocationChanged.
    /// </summary>
    private Priratix.Location loc;
    /// <summary>
    /// Adjusted stats, built from baseStatus by AdjustStatus. SetHp clamps against this MaxHp, not
    /// the base one.
    /// </summary>
    private UnitStatus status;
    /// <summary>
    /// Raw stats for the current level and generation, filled field by field in CalculateStatus.
    /// </summary>
    private UnitStatus baseStatus;
    private ConditionList conditions;
    /// <summary>
    /// Starts at 1. It takes effect in stats only through CalculateStatus, which the Level setter
    /// calls.
    /// </summary>
    private int level = 1;
    /// <summary>
    /// Always kept within 0..status.MaxHp by SetHp, except that Delete writes 0 directly.
    /// </summary>
    private int hp = 1;
    /// <summary>
    /// Seconds left before the next auto attack may be tried. UpdateAttack counts it down and
    /// ResetAttackTimer refills it to AtkSpan.
    /// </summary>
    private float atkTimer = 0;
    /// <summary>
    /// Progress toward the next cell while walking. UpdateWalk moves the unit at 0.5 and subtracts
    /// 1, so the value runs on from -0.5 up to 0, where walking stops.
    /// </summary>
    private float posOffset = 0f;
    private bool isWalking = false;
    /// <summary>
    /// Cached result of GetBingoLevel. Each level adds 10% to Atk, Def and MDef in AdjustStatus.
    /// </summary>
    private int bingoLevel = 0;
    private bool isFighting = false;
    private float scale = 1f;
    /// <summary>
    /// Raised on the attacker inside Damage when its hit leaves this unit dead.
    /// </summary>
    private int defeatCount;
    /// <summary>
    /// Last SituationLastUpdatedTiming seen by Attack. It lets a failed target search be skipped
    /// until the game situation changes, and it is reset to 0 once targets are found.
    /// </summary>
    private int situationLastCheckTiming = 0;

    #endregion

    #region コンストラクタ

    /// <summary>
    /// Only the condition list is built here. Until Property is assigned, prop stays null, so
    /// Generation must not be read and ToString cannot give a symbol.
    /// </summary>
    public Unit() {
      conditions = new ConditionList(this, OnAddCondition, OnRemoveCondition);
    }

    #endregion

    #region イベント
    
    /// <summary>
    /// The second argument is the location the unit left, not the new one.
    /// </summary>
    public event Action<Unit, Priratix.Location> LocationChanged;
    public event Action<Unit> BeginAttack;
    public event Action<Unit> BeginExtraAttack;
    public event Action<Unit> BeginTrapBuilding;
    /// <summary>
    /// Arguments are target, attacker (may be null), attack property, damage, HP before the hit,
    /// and whether the hit was a counter.
    /// </summary>
    public event Action<Unit, Unit, AttackProperty, int, int, bool> Damaged;
    /// <summary>
    /// Arguments are target, healer (may be null), requested heal amount and HP before the heal.
    /// </summary>
    public event Action<Unit, Unit, int, int> Healed;
    public event Action<Unit, ConditionKind> ConditionAdded;
    /// <summary>
    /// The mask can hold several kinds when they are removed together.
    /// </summary>
    public event Action<Unit, ConditionMask> ConditionRemoved;
    public event Action<Unit, Trap> BuiltTrap;

    #endregion

    #region プロパティ

    [DebugEntity(Caption = "ビュー", Order = 0)]
    public IUnitView View {
      get { return view; }
    }

    /// <summary>
    /// Assigning a property recomputes both stat sets and reclamps HP.
    /// </summary>
    [DebugEntity(Caption = "プロパティ", Order = 10, Separate = true)]
    public UnitProperty Property {
      get { return prop; }
      set {
        prop = value;
        CalculateStatus();
      }
    }

    /// <summary>
    /// Generation data for the current level. It reads prop, so Property must be assigned before
    /// this, CalculateStatus on a non-null prop, or any attack or trap logic runs.
    /// </summary>
    [DebugEntity(Caption = "進化段階情報", Order = 20)]
    public UnitGeneration Generation {
      get { return prop.GetUnitGeneration(Level); }
    }

    /// <summary>
    /// Derived classes may narrow this further. The base only excludes dead units.
    /// </summary>
    public virtual bool IsActive {
      get { return !IsDead; }
    }

    [DebugEntity(Caption = "座標", Order = 20, Separate = true)]
    public Priratix.Location Location {
      get { return loc; }
      set { SetLocation(value); }
    }

    [DebugEntity(Caption = "向き", Order = 30)]
    public Direction Direction { get; set; }

    /// <summary>
    /// Changing the level recalculates stats. If MaxHp falls below HP, HP is cut to the new
    /// maximum, but it is not raised when MaxHp grows.
    /// </summary>
    [DebugEntity(Caption = "Level", Order = 100, Separate = true)]
    public int Level {
      get { return level; }
      set {
        level = value;
        CalculateStatus();
      }
    }

    [DebugEntity(Caption = "HP", Order = 110)]
    public int Hp {
      get { return hp; }
      set { SetHp(value); }
    }

    /// <summary>
    /// Derived classes may overwrite this, but the next CalculateStatus replaces it again.
    /// </summary>
    [DebugEntity(Caption = "ステータス", Order = 120)]
    public UnitStatus Status {
      get { return status; }
      protected set { status = value; }
    }

    [DebugEntity(Caption = "基本ステータス", Order = 121)]
    public UnitStatus BaseStatus {
      get { return baseStatus; }
      private set { baseStatus = value; }
    }

    [DebugEntity(Caption = "状態の集合", Order = 125)]
    public IConditionList Conditions {
      get { return conditions; }
    }

    [DebugEntity(Caption = "攻撃タイマー", Order = 151)]
    public float AttackTimer {
      get { return atkTimer; }
      protected set { atkTimer = value; }
    }

    [DebugEntity(Caption = "座標OFS", Order = 161)]
    public float PositionOffset {
      get { return posOffset; }
      protected set { posOffset = value; }
    }

    [DebugEntity(Caption = "歩行中かどうか", Order = 162)]
    public bool IsWalking {
      get { return isWalking; }
    }

    /// <summary>
    /// Always false in the base, and the setter discards its value.
    /// </summary>
    [DebugEntity(Caption = "ピンチかどうか", Order = 163)]
    public virtual bool IsPinch {
      get { return false; }
      protected set { }
    }

    public int DefeatCount {
      get { return defeatCount; }
    }

    /// <summary>
    /// Only sets the flag. UpdateWalk does the movement one frame at a time and clears the flag
    /// after one cell or on an obstacle.
    /// </summary>
    [DebugEntity(Caption = "１セル歩行", Order = 170)]
    public void Walk() {
      isWalking = true;
    }

    public void KnockBack() {
      throw new NotSupportedException("ノックバックは未実装です.");
    }

    /// <summary>HPが 0 以下かどうかを取得します.</summary>
    public bool IsDead {
      // Because SetHp clamps at 0, this is true exactly when HP is 0.
      get { return Hp <= 0; }
    }

    /// <summary>プレイヤー領域上に存在しているかどうかを取得します.</summary>
    public bool IsOnThePlayerZone {
      // For example, (1,-1) is inside and (2,0) or (0,-2) is outside.
      get {
        return Location.X >= -1 && Location.X <= 1
            && Location.Y >= -1 && Location.Y <= 1;
      }
    }

    /// <summary>このユニットが居る領域を取得します.</summary>
    public Direction? Zone {
      // Null while the unit stands inside the player zone.
      get { return GetZone(Location); }
    }

    /// <summary>ビンゴレベルを取得します.</summary>
    public int BingoLevel {
      get { return bingoLevel; }
    }

    /// <summary>誰かと戦っているかどうかを取得します.</summary>
    public bool IsFighting {
      get { return isFighting; }
      protected set { isFighting = value; }
    }

    /// <summary>
    /// When set, Damage skips the HP loss but still runs counters, OnDamaged, the view and the
    /// Damaged event.
    /// </summary>
    [DebugEntity(Caption = "無敵", Order = 200)]
    public bool IsInvincible { get; set; }

    /// <summary>スケールを取得または設定します.</summary>
    public float Scale {
      get { return scale; }
      set { scale = value; }
    }

    /// <summary>0.9fを返します.</summary>
    public static float BaseScale {
      get { return 0.9f; }
    }

    /// <summary>
    /// Static flags shared by every unit instance.
    /// </summary>
    private static bool s_autoDirectionChange = true;
    /// <summary>
    /// When true, TestAttackTarget also rejects targets the attack would have no effect on.
    /// </summary>
    private static bool s_verifyAttackEffectivity = true;

    /// <summary>自動向き変化モードを取得または設定します.</summary>
    public static bool AutoDirectionChangeMode {
      get { return s_autoDirectionChange; }
      set { s_autoDirectionChange = value; }
    }

    #endregion

    #region メソッド

    #region 公開

    /// <summary>毎フレームごとの更新処理を行います.</summary>
    public virtual void Update() {
      // Walking runs first so that a move and its status recalculation happen before bingo and
      // attack are evaluated. Conditions tick last, so an expiry this frame affects attacks only
      // from the next frame.
      UpdateWalk();
      UpdateBingo();
      UpdateAttack();
      UpdateConditions();
    }

    /// <summary>ウェーブ開始時に呼ばれます.</summary>
    public virtual void OnBeginWave() {}

    /// <summary>ウェーブ終了時に呼ばれます.</summary>
    public virtual void OnEndWave() {
      // Only visual effects are stopped. The conditions themselves stay in the list.
      if (view != null) view.StopConditionEffects();
    }

    public void Delete() {
      // Only allowed while the game is not running. Without a view there is nothing to tear down,
      // so it returns early.
      if (GameManager.Instance.IsRunning) throw new InvalidOperationException("この処理はゲーム中に呼び出せません.");
      if (view == null) return;
      hp = 0;
      // Clearing fires OnRemoveCondition for any stored conditions, so status is recalculated and
      // the situation is reset before the view is cleaned up.
      conditions.Clear();
      view.Cleanup();
    }

    /// <summary>アピールします.</summary>
    public virtual bool ExtraAttack() {
      // Unlike Attack, this ignores walking, the view's attack state and the situation timing. It
      // only requires that no active condition forbids attacking and that targets exist.
      if (conditions.Any(cond => cond.IsActive && cond.ForbidsAttacking)) return false;
      if (view == null) return false;
      Direction extraAttackDir;
      var targets = GetAttackTargets(out extraAttackDir);
      if (targets == null || targets.IsEmpty()) return false;
      // The unit always turns toward the extra attack direction, even when a condition forbids
      // turning.
      Direction = extraAttackDir;
      if (!OnBeginAttack(targets)) return false;
      ResetAttackTimer();
      // Resetting the offset also stops any walk in progress.
      ResetPositionOffset();
      view.ExtraAttack(Status.AttackType);
      if (BeginExtraAttack != null) BeginExtraAttack(this);
      // Player input is turned off here and nothing in this class turns it back on.
      GameManager.Instance.InputEnable = false;
      return true;
    }

    /// <summary>ダメージを受けます.</summary>
    /// <param name="damage">ダメージ値.</param>
    public void Damage(Unit attacker, AttackProperty attackProp, int damage, bool isCounter = false) {
      // Order matters: running check, time-stop rule, attacker veto, HP loss, counter, death
      // cleanup, hook, then view and event.
      var attackerId = attacker != null ? attacker.Property.symbol : "(null)";
      var orgHp = Hp;
      // 進行が終わってたら何もしない
      if (!GameManager.Instance.IsRunning) return;
      // With time stopped, only an attacker whose class symbol is "princess" can land damage. A
      // null attacker is also rejected.
      if (Time.timeScale <= 0f) {
        // 時間停止中はおひめさま以外の攻撃は失敗する
        if (attacker == null || attacker.Property.Class.symbol != "princess") return;
      }
      // 攻撃時処理を呼び出す
      if (attacker != null && !attacker.OnAttack(this)) return;
      var isInvincible = IsInvincible;
      // The write goes through SetHp and clamps at 0, so with HP 5 and damage 8 the result is 0.
      if (!isInvincible) Hp -= damage;
      // 反撃があれば実行する
      if (attacker != null && Generation.actions != null && !isCounter) {
        CheckAction(attacker, attackProp, damage);
      }
      // 死亡していたら後始末
      if (IsDead) {
        // Clearing conditions on death triggers OnRemoveCondition, which recalculates status and
        // resets the situation.
        conditions.Clear();
        // 撃破数を増やす
        if (attacker != null) ++attacker.defeatCount;
      }
      OnDamaged(attacker, damage);
      // A hit of 0 still calls OnDamaged but shows nothing and raises no Damaged event.
      if (damage > 0) {
        view.Damage(attacker, attackProp, damage, orgHp);
        if (Damaged != null) {
          Damaged(this, attacker, attackProp, damage, orgHp, isCounter);
        }
      }
    }

    /// <summary>回復されます.</summary>
    /// <param name="value">回復量.</param>
    public void Heal(Unit healer, AttackProperty attackProp, int value, bool resurrectable = false) {
      // A healer's OnAttack hook can cancel the heal. Dead units stay dead unless resurrectable is
      // true.
      var orgHp = Hp;
      if (healer != null && !healer.OnAttack(this)) return;
      if (!resurrectable && IsDead) return;
      // SetHp clamps at MaxHp, so at 90/100 a heal of 30 ends at 100 while OnHealed, the view and
      // Healed still receive 30 with orgHp 90.
      Hp += value;
      OnHealed(healer, value);
      if (value > 0) {
        view.Heal(healer, attackProp, value, orgHp);
        if (Healed != null) Healed(this, healer, value, orgHp);
      }
    }

    /// <summary>追加効果を発揮します.</summary>
    public void AffectAdditionalEffect(AttackAdditionalEffect effect, int chargeCount) {
      // Maps an attack's extra effect to a new condition on this unit. Paralysis, Stone, Ice and
      // Bind pass 3.0f, Hole passes 5.0f and LongArch 10.0f. The numbered buff and debuff tiers
      // pass 1 to 3, and chargeCount is handed through unchanged.
      switch (effect) {
        case AttackAdditionalEffect.None:         break;
        // Refresh removes every stored condition that is not positive, including inactive ones.
        case AttackAdditionalEffect.Refresh:      Conditions.Remove(cond => !cond.IsPositive); break;
        case AttackAdditionalEffect.KnockBack:    KnockBack(); break;
        case AttackAdditionalEffect.Paralysis:    Conditions.Add(new Paralysis(this, chargeCount, 3.0f));      break;
        case AttackAdditionalEffect.Stone:        Conditions.Add(new Stone(this, chargeCount, 3.0f));          break;
        case AttackAdditionalEffect.Ice:          Conditions.Add(new Ice(this, chargeCount, 3.0f));            break;
        case AttackAdditionalEffect.Bind:         Conditions.Add(new Binding(this, chargeCount, 3.0f));        break;
        case AttackAdditionalEffect.Hole:         Conditions.Add(new PitIn(this, chargeCount, 5.0f));          break;
        case AttackAdditionalEffect.Regeneration: Conditions.Add(new Regeneration(this, chargeCount, 1));      break;
        case AttackAdditionalEffect.Poison:       Conditions.Add(new Poison(this, chargeCount, 1));            break;
        case AttackAdditionalEffect.Fire:         Conditions.Add(new Fire(this, chargeCount, 1));              break;
        case AttackAdditionalEffect.AtkBuff:      Conditions.Add(new AtkBuff(this, chargeCount, 1));           break;
        case AttackAdditionalEffect.AtkBuff2:     Conditions.Add(new AtkBuff(this, chargeCount, 2));           break;
        case AttackAdditionalEffect.AtkBuff3:     Conditions.Add(new AtkBuff(this, chargeCount, 3));           break;
        case AttackAdditionalEffect.DefBuff:      Conditions.Add(new DefBuff(this, chargeCount, 1));           break;
        case AttackAdditionalEffect.DefBuff2:     Conditions.Add(new DefBuff(this, chargeCount, 2));           break;
        case AttackAdditionalEffect.DefBuff3:     Conditions.Add(new DefBuff(this, chargeCount, 3));           break;
        case AttackAdditionalEffect.MDefBuff:     Conditions.Add(new MDefBuff(this, chargeCount, 1));          break;
        case AttackAdditionalEffect.MDefBuff2:    Conditions.Add(new MDefBuff(this, chargeCount, 2));          break;
        case AttackAdditionalEffect.MDefBuff3:    Conditions.Add(new MDefBuff(this, chargeCount, 3));          break;
        case AttackAdditionalEffect.SpeedBuff:    Conditions.Add(new SpeedBuff(this, chargeCount, 1));         break;
        case AttackAdditionalEffect.SpeedBuff2:   Conditions.Add(new SpeedBuff(this, chargeCount, 2));         break;
        case AttackAdditionalEffect.SpeedBuff3:   Conditions.Add(new SpeedBuff(this, chargeCount, 3));         break;
        case AttackAdditionalEffect.AtkDebuff:    Conditions.Add(new AtkDebuff(this, chargeCount, 1));         break;
        case AttackAdditionalEffect.AtkDebuff2:   Conditions.Add(new AtkDebuff(this, chargeCount, 2));         break;
        case AttackAdditionalEffect.AtkDebuff3:   Conditions.Add(new AtkDebuff(this, chargeCount, 3));         break;
        case AttackAdditionalEffect.DefDebuff:    Conditions.Add(new DefDebuff(this, chargeCount, 1));         break;
        case AttackAdditionalEffect.DefDebuff2:   Conditions.Add(new DefDebuff(this, chargeCount, 2));         break;
        case AttackAdditionalEffect.DefDebuff3:   Conditions.Add(new DefDebuff(this, chargeCount, 3));         break;
        case AttackAdditionalEffect.MDefDebuff:   Conditions.Add(new MDefDebuff(this, chargeCount, 1));        break;
        case AttackAdditionalEffect.MDefDebuff2:  Conditions.Add(new MDefDebuff(this, chargeCount, 2));        break;
        case AttackAdditionalEffect.MDefDebuff3:  Conditions.Add(new MDefDebuff(this, chargeCount, 3));        break;
        case AttackAdditionalEffect.SpeedDebuff:  Conditions.Add(new SpeedDebuff(this, chargeCount, 1));       break;
        case AttackAdditionalEffect.SpeedDebuff2: Conditions.Add(new SpeedDebuff(this, chargeCount, 2));       break;
        case AttackAdditionalEffect.SpeedDebuff3: Conditions.Add(new SpeedDebuff(this, chargeCount, 3));       break;
        case AttackAdditionalEffect.LongArch:     Conditions.Add(new LongArch(this, chargeCount, 10.0f));      break;
        case AttackAdditionalEffect.HPDrain:                                                                   break;
      }
    }

    public void ResetAttackTimer() {
      // Refills the countdown from the adjusted AtkSpan, so speed buffs and debuffs change the
      // next gap.
      atkTimer = Status.AtkSpan;
    }

    public void ResetPositionOffset() {
      // Also ends walking, so the unit stays in its current cell.
      posOffset = 0;
      isWalking = false;
    }

    /// <summary>
    /// A target must match the category mask through the derived TestUnitCategory and share at
    /// least one collider height bit with the attack height. Unless the effectiveness flag is off
    /// or the attack is in extra mode, heals on full-HP targets are refused. Attacks with power 0
    /// are refused when their extra effect would not take, for example poison on an already
    /// poisoned unit.
    /// </summary>
    public bool TestAttackTarget(Unit unit) {
      var atkTargets = Status.AttackTarget;
      var atkHeight = Status.AttackHeight;
      if (!TestUnitCategory(unit, atkTargets)) return false;
      if ((atkHeight & unit.Status.ColliderHeight) == 0) return false;
      if (s_verifyAttackEffectivity && !status.ExtraMode) {
        var atkType = Status.AttackType;
        // For example, a Heal or FixedHeal attack on a unit at 100/100 HP is refused.
        if (unit.Hp >= unit.Status.MaxHp) {
          if (atkType.type == AttackType.Heal || atkType.type == AttackType.FixedHeal) {
            return false;
          }
        }
        if (atkType.power == 0 && atkType.additional != AttackAdditionalEffect.None) {
          if (!unit.IsEffectiveAdditionalEffect(atkType.additional)) return false;
        }
      }
      return true;
    }

    /// <summary>建造可能な罠の座標を取得します.</summary>
    public Priratix.Location? GetBuildingLocation() {
      // Tries the facing direction, then clockwise, then counter-clockwise, then behind. The first
      // buildable cell wins.
      return GetBuildingLocation(Direction)
          ?? GetBuildingLocation(Direction.RotateCW())
          ?? GetBuildingLocation(Direction.RotateCCW())
          ?? GetBuildingLocation(Direction.Reverse());
    }

    /// <summary>
    /// With trap distance 2, the adjacent cell must hold no unit and the cell two steps away is
    /// then tested. With distance 1, no cell is walked and the adjacent cell is tested directly.
    /// </summary>
    public Priratix.Location? GetBuildingLocation(Direction dir) {
      if (Generation.Trap == null) return null;
      var distance = Generation.Trap.distance;
      var loc = Location;
      // Any unit on an intermediate cell blocks the whole direction.
      for (var i = 0; i < distance - 1; ++i) {
        loc = Priratix.Location.AddDirection(loc, dir);
        var units = GameManager.Instance.GetUnitsByLocation(loc);
        if (!units.IsEmpty()) return null;
      }
      // With distance 0 or less, the unit's own cell is tested.
      if (distance >= 1) loc = Priratix.Location.AddDirection(loc, dir);
      if (TestBuildableLocation(loc)) return loc;
      else return null;
    }

    /// <summary>
    /// A cell is buildable only if its zone's terrain allows traps and it lies exactly distance
    /// cells beyond the player zone, within the zone's three-wide strip. For distance 2 that means
    /// X = ±3 with Y in -1..1, or Y = ±3 with X in -1..1.
    /// </summary>
    public bool TestBuildableLocation(Priratix.Location loc) {
      if (Generation.Trap == null) return false;
      var zone = GetZone(loc);
      if (zone != null) {
        // LevelInfo.terrain is indexed by the integer value of the zone direction.
        var terrain = GameManager.Instance.LevelInfo.terrain[(int)zone];
        if (!terrain.IsTrapBuildable()) return false;
      }
      var howFar = false;
      var distance = Generation.Trap.distance;
      if (loc.X == -1 - distance || loc.X == 1 + distance) {
        howFar = (loc.Y >= -1 && loc.Y <= 1);
      } else if (loc.Y == -1 - distance || loc.Y == 1 + distance) {
        howFar = (loc.X >= -1 && loc.X <= 1);
      }
      if (!howFar) return false;
      var units = GameManager.Instance.GetUnitsByLocation(loc);
      // An empty cell is buildable only while the view still has a cached trap of this skill.
      if (units.IsEmpty()) return !TrapCacheIsEmpty();
      if (units.Count() == 1) {
        var unit = units.First();
        // A single trap that is still being built may be replaced, while any other occupant blocks
        // the cell.
        if (unit is Trap && ((Trap)unit).IsBuilding) {
          // 設置系罠なら上書き
          return true;
        }
      }
      return false;
    }

    /// <summary>現在の向きでぶつかるユニットを取得します.</summary>
    public IEnumerable<Unit> GetObstacles() {
      return GetObstacles(this, Location, Direction);
    }

    /// <summary>自分の進行方向にある他ユニットを取得します.</summary>
    public static IEnumerable<Unit> GetObstacles(Unit unit, Priratix.Location location, Direction direction) {
      // Small units check only the cell ahead. Other sizes check the cell two steps ahead plus its
      // clockwise and counter-clockwise neighbours, a three-wide row. Only units whose collider
      // heights overlap count. The result is lazy and re-queries the grid each time it is
      // enumerated.
      if (unit.prop.size == UnitSize.Small) {
        var front = Priratix.Location.AddDirection(location, direction);
        foreach (var t in GameManager.Instance.GetUnitsByLocation(front).Where(u => unit.DetectCollisionTo(u))) yield return t;
      } else {
        var front = Priratix.Location.AddDirection(location, direction);
        front = Priratix.Location.AddDirection(front, direction);
        foreach (var t in GameManager.Instance.GetUnitsByLocation(front).Where(u => unit.DetectCollisionTo(u))) yield return t;
        var right = Priratix.Location.AddDirection(front, direction.RotateCW());
        foreach (var t in GameManager.Instance.GetUnitsByLocation(right).Where(u => unit.DetectCollisionTo(u))) yield return t;
        var left = Priratix.Location.AddDirection(front, direction.RotateCCW());
        foreach (var t in GameManager.Instance.GetUnitsByLocation(left).Where(u => unit.DetectCollisionTo(u))) yield return t;
      }
    }

    /// <summary>ビューをセットします.</summary>
    public void SetView(IUnitView view) {
      // The view is injected after construction, and until then attacks and trap building are
      // refused.
      this.view = view;
    }

    #endregion

    #region 派生クラス用

    /// <summary>攻撃処理の開始直前に呼ばれます.</summary>
    protected virtual bool OnBeginAttack(IEnumerable<Priratix.Location> locations) {
      // Derived classes return false to cancel. The caller then stops before resetting the timer
      // or starting the animation.
      return true;
    }

    /// <summary>罠の建造開始直前に呼ばれます.</summary>
    protected virtual bool OnBeginBuilding(Priratix.Location location) {
      return true;
    }

    /// <summary>攻撃を行った時に呼ばれます.</summary>
    protected virtual bool OnAttack(Unit target) {
      // Called on the acting unit from Damage and Heal on the target. Returning false cancels the
      // whole effect.
      return true;
    }

    /// <summary>ダメージを受けた時に呼ばれます.</summary>
    protected virtual void OnDamaged(Unit attacker, int damage) {}

    /// <summary>回復された時に呼ばれます.</summary>
    protected virtual void OnHealed(Unit healer, int value) {}

    /// <summary>アピール終了時の処理を行います.</summary>
    internal virtual void OnExtraAttackFinished() {}

    /// <summary>ビンゴレベルを取得します.</summary>
    protected virtual int GetBingoLevel() { return 0; }

    /// <summary>
    /// 指定したユニットと衝突するかどうかを判定します.
    /// </summary>
    /// <param name="unit">衝突判定を行うユニット.</param>
    /// <returns>衝突すれば真, しなければ偽.</returns>
    protected bool DetectCollisionTo(Unit unit) {
      // Heights are bit masks, so any shared bit counts as a collision.
      var myHeight = Status.ColliderHeight;
      var targetHeight = unit.Status.ColliderHeight;
      return (myHeight & targetHeight) != 0;
    }

    /// <summary>ステータスを補正します.</summary>
    protected virtual UnitStatus AdjustStatus(UnitStatus baseStatus) {
      // After the game finishes, base stats are returned unchanged. Otherwise bingo is applied
      // first, then each active condition in kind order.
      var stat = baseStatus;
      if (GameManager.Instance.IsFinished) return stat;
      if (bingoLevel > 0) {
        // Integer math truncates, so Atk 57 at bingo level 2 becomes 57*120/100 = 68.
        stat.Atk = (stat.Atk * (100 + bingoLevel * 10)) / 100;
        stat.Def = (stat.Def * (100 + bingoLevel * 10)) / 100;
        stat.MDef = (stat.MDef * (100 + bingoLevel * 10)) / 100;
      }
      foreach (var cond in conditions) {
        if (!cond.IsActive) continue;
        cond.AdjustStatus(ref stat);
      }
      return stat;
    }

    /// <summary>攻撃対象とする座標を取得します.</summary>
    protected virtual IEnumerable<Priratix.Location> GetAttackTargets(out Direction dir) {
      // The base reports the current facing and leaves the cells to RangeFilter. Overrides may
      // pick another direction, which Attack then turns to.
      dir = Direction;
      var atkRange = Status.AttackRange;
      // 範囲フィルタ
      return RangeFilter.Filter(this, Direction, atkRange);
    }

    /// <summary>座標を設定します.</summary>
    private void SetLocation(Priratix.Location loc) {
      // Status is recalculated on every move so that location-based adjustments stay current.
      // Setting the same location does nothing.
      if (this.loc != loc) {
        var oldLoc = this.loc;
        this.loc = loc;
        CalculateStatus();
        if (LocationChanged != null) LocationChanged(this, oldLoc);
      }
    }

    /// <summary>HPを設定します.</summary>
    private void SetHp(int hp) {
      // Clamps to 0..adjusted MaxHp. For example, 150 with MaxHp 120 stores 120.
      this.hp = Utility.Clamp(hp, 0, status.MaxHp);
    }

    /// <summary>ステータスを計算します.</summary>
    protected void CalculateStatus() {
      // Without a property, placeholder stats of 1 are used so that the unit still has a valid
      // status and attack record.
      if (prop == null) {
        baseStatus.MaxHp = 1;
        baseStatus.Atk = 1;
        baseStatus.Def = 1;
        baseStatus.MDef = 1;
        baseStatus.AtkSpan = 1f;
        baseStatus.Speed = 1f;
        baseStatus.AttackTarget = UnitCategoryMask.Enemy;
        baseStatus.AttackRange = CellRange.Front;
        baseStatus.AttackHeight = CellHeight.Full;
        baseStatus.AttackPrioritizeMethod = AttackPrioritizeMethod.None;
        baseStatus.AttackType = PropertyManager.Instance.AttackPropertySheet.Records["default"];
        baseStatus.ColliderHeight = CellHeight.Full;
      } else {
        // Each stat comes from StatusCalculator using the generation's level-1 and level-100
        // values at the current level.
        var gen = Generation;
        baseStatus.MaxHp = StatusCalculator.CalcMaxHp(level, gen.hp1, gen.hp100);
        baseStatus.Atk = StatusCalculator.CalcAtk(level, gen.atk1, gen.atk100);
        baseStatus.Def = StatusCalculator.CalcDef(level, gen.def1, gen.def100);
        baseStatus.MDef = StatusCalculator.CalcMDef(level, gen.mdf1, gen.mdf100);
        baseStatus.AtkSpan = gen.atkSpan;
        baseStatus.Speed = gen.speed;
        baseStatus.AttackTarget = gen.target;
        baseStatus.AttackRange = gen.range;
        baseStatus.AttackHeight = gen.atkHeight;
        baseStatus.AttackPrioritizeMethod = gen.atkPrioritize;
        baseStatus.AttackType = gen.AttackType;
        baseStatus.ColliderHeight = gen.collision;
      }
      status = AdjustStatus(baseStatus);
      // Reapplies the HP clamp against the possibly new MaxHp.
      SetHp(Hp); // 上限をチェックさせる
    }

    /// <summary>歩行を更新します.</summary>
    protected virtual void UpdateWalk() {
      if (!isWalking) return;
      // A condition that forbids walking pauses the step without resetting progress.
      if (conditions.Any(cond => cond.IsActive && cond.ForbidsWalking)) return;
      var old = posOffset;
      posOffset += Time.deltaTime * Status.Speed;
      // Trace with Speed 2 and 0.1 s frames: 0.2, 0.4, 0.6 moves the unit and leaves -0.4, then
      // -0.2, then 0.0. Since the previous value was negative, walking ends after exactly one
      // cell.
      if (posOffset >= 0) {
        if (old < 0) {
          ResetPositionOffset();
          return;
        }
        // Obstacles are checked only in the first half of the step, before the cell changes. A
        // blocked step snaps back to offset 0 and stops.
        if (!GetObstacles().IsEmpty()) {
          ResetPositionOffset();
        } else if (posOffset >= 0.5f) {
          Location = Priratix.Location.AddDirection(Location, Direction);
          --posOffset;
        }
      }
    }

    /// <summary>ビンゴレベルを更新します.</summary>
    protected virtual void UpdateBingo() {
      var oldLevel = bingoLevel;
      bingoLevel = GetBingoLevel();
      // Status is recomputed only when the level actually changes.
      if (oldLevel != bingoLevel) CalculateStatus();
    }

    /// <summary>攻撃を行います.</summary>
    protected virtual bool UpdateAttack() {
      // Units without auto attack never count down or attack here.
      if (!Generation.autoAttack) return false;
      atkTimer -= Time.deltaTime;
      if (atkTimer > 0) return false;
      // The timer stays at 0 while no attack succeeds, so Attack is tried every frame until one
      // starts.
      atkTimer = 0;
      // The result is stored so IsFighting reports whether the latest attempt started an attack.
      isFighting = Attack();
      return isFighting;
    }

    /// <summary>攻撃を行います.</summary>
    protected bool Attack() {
      // Attempts are refused while a condition forbids attacking, without a view, while walking or
      // while an attack animation plays.
      if (conditions.Any(cond => cond.IsActive && cond.ForbidsAttacking)) return false;
      if (view == null) return false;
      if (isWalking || view.IsAttacking) return false;
      // If the situation has not changed since the last search, for example both timings are 5,
      // the search is skipped. A successful search resets the stored timing to 0 so the next call
      // searches again.
      if (situationLastCheckTiming >= GameManager.Instance.SituationLastUpdatedTiming) return false;
      situationLastCheckTiming = GameManager.Instance.SituationLastUpdatedTiming;
      Direction dir;
      var targets = GetAttackTargets(out dir);
      if (targets == null || targets.IsEmpty()) return false;
      situationLastCheckTiming = 0;
      // The unit turns to the target direction unless a condition forbids turning.
      if (!Conditions.Any(cond => cond.IsActive && cond.ForbidsTurning)) Direction = dir;
      if (!OnBeginAttack(targets)) return false;
      ResetAttackTimer();
      view.Attack(Status.AttackType);
      if (BeginAttack != null) BeginAttack(this);
      return true;
    }

    protected bool BuildTrap() {
      // Trap building is blocked by any active condition that forbids attacking or turning,
      // because the unit must face the build cell.
      if (conditions.Any(cond => cond.IsActive && (cond.ForbidsAttacking || cond.ForbidsTurning))) return false;
      if (view == null) return false;
      if (isWalking || view.IsAttacking) return false;
      var locNullable = GetBuildingLocation();
      if (locNullable == null) return false;
      var buildableLoc = locNullable.Value;
      // When several directions lead to the cell, the first candidate is used.
      Direction = LocationUtility.CalcDirection(Location, buildableLoc, (dirs => dirs[0]));
      if (!OnBeginBuilding(buildableLoc)) return false;
      ResetAttackTimer();
      view.BuildTrap();
      if (BeginTrapBuilding != null) BeginTrapBuilding(this);
      return true;
    }

    /// <summary>地形に応じてステータスを調整します.</summary>
    protected void AdjustStatusByTerrain(ref UnitStatus status, TerrainKind terrain) {
      // Only units whose collider includes Ground or Low get terrain effects. Percent changes use
      // integer math, so in a swamp Def 50 becomes 60, AtkSpan 1.0 becomes 1.3 and Speed is
      // multiplied by 0.7.
      if ((Generation.collision & (CellHeight.Ground | CellHeight.Low)) == 0) return;
      switch (terrain) {
        case TerrainKind.Road:
          if ((Generation.group & UnitGroupMask.Human) != 0) status.Speed *= 1.3f;
          break;
        case TerrainKind.Swamp:
          status.Def = status.Def * 120 / 100;
          status.AtkSpan *= 1.3f;
          status.Speed *= 0.7f;
          break;
        case TerrainKind.Shallows:
          if ((Generation.group & UnitGroupMask.Fish) != 0) {
            status.Atk = status.Atk * 120 / 100;
            status.Def = status.Def * 120 / 100;
            status.Speed *= 1.5f;
          }
          break;
        case TerrainKind.Lava:
          status.Atk = status.Atk * 120 / 100;
          break;
        case TerrainKind.Ice:
          status.Speed *= 1.5f;
          break;
        case TerrainKind.Barrier:
          status.Def = status.Def * 120 / 100;
          status.MDef = status.MDef * 120 / 100;
          break;
      }
    }

    /// <summary>状態を更新します.</summary>
    protected virtual void UpdateConditions() {
      conditions.Update();
    }

    /// <summary>
    /// Adding a condition recomputes status, notifies the view and listeners, and resets the
    /// situation so that Attack searches for targets again.
    /// </summary>
    private void OnAddCondition(ConditionKind kind) {
      CalculateStatus();
      if (view != null) view.OnAddCondition(kind);
      if (ConditionAdded != null) ConditionAdded(this, kind);
      GameManager.Instance.ResetSituation();
    }

    /// <summary>
    /// Runs once per removal call with the combined mask of all removed kinds.
    /// </summary>
    private void OnRemoveCondition(ConditionMask mask) {
      CalculateStatus();
      if (view != null) view.OnRemoveCondition(mask);
      if (ConditionRemoved != null) ConditionRemoved(this, mask);
      GameManager.Instance.ResetSituation();
    }

    internal void OnBuildTrap(Trap trap) {
      if (BuiltTrap != null) BuiltTrap(this, trap);
      // Resetting the situation lets waiting attackers look for targets again.
      GameManager.Instance.ResetSituation();
    }

    private bool TrapCacheIsEmpty() {
      // Throws when the generation has no trap skill. TestBuildableLocation checks this before it
      // gets here.
      if (Generation.Trap == null) throw new InvalidOperationException("罠スキルが未設定です.");
      return GameView.Instance.TrapCacheIsEmpty(Generation.Trap.symbol);
    }

    /// <summary>反撃ルーチンを実行します.</summary>
    private void CheckAction(Unit attacker, AttackProperty attackProp, int damage) {
      // Every action whose trigger matches fires, so one hit can start several. Every trigger
      // needs damage above 0, and the typed ones also need a non-null attack property.
      foreach (var action in Generation.actions) {
        switch (action.condition) {
          case UnitActionCondition.AnyDamage:
            if (damage > 0) DoAction(action, attacker, damage);
            break;
          case UnitActionCondition.PhysicalDamage:
            if (damage > 0 && attackProp != null && attackProp.type == AttackType.Physical) DoAction(action, attacker, damage);
            break;
          case UnitActionCondition.MagicalDamage:
            if (damage > 0 && attackProp != null && attackProp.type == AttackType.Magical) DoAction(action, attacker, damage);
            break;
          case UnitActionCondition.TouchDamage:
            if (damage > 0 && attackProp != null && attackProp.touch) DoAction(action, attacker, damage);
            break;
        }
      }
    }

    private void DoAction(UnitAction action, Unit attacker, int damage) {
      switch (action.action) {
        case UnitActionKind.Attack:
          // The Attack action uses the normal gating in Attack, so it can quietly do nothing.
          Attack();
          break;
        case UnitActionKind.CounterOneThird:
          // Counters play the attack record named by the action's cookie at the attacker's cell.
          // Damage 10 gives 3 for a third, and damage 2 gives 0, which is clamped up to 1.
          GameView.Instance.AttackEffectManager.Play(GameView.Instance.OwnerScene, this, attacker.Location, PropertyManager.Instance.AttackPropertySheet.Records[action.cookie], 1.0f, false, Utility.Clamp(damage / 3, 1, DamageCalculator.MaxDamage), true);
          break;
        case UnitActionKind.CounterHalf:
          GameView.Instance.AttackEffectManager.Play(GameView.Instance.OwnerScene, this, attacker.Location, PropertyManager.Instance.AttackPropertySheet.Records[action.cookie], 1.0f, false, Utility.Clamp(damage / 2, 1, DamageCalculator.MaxDamage), true);
          break;
        case UnitActionKind.CounterOne:
          GameView.Instance.AttackEffectManager.Play(GameView.Instance.OwnerScene, this, attacker.Location, PropertyManager.Instance.AttackPropertySheet.Records[action.cookie], 1.0f, false, Utility.Clamp(damage, 1, DamageCalculator.MaxDamage), true);
          break;
      }
    }

    /// <summary>
    /// An effect counts as effective when the target has no active condition of that kind. Tiers
    /// share one kind, so any active AtkBuff blocks all three AtkBuff tiers. Refresh needs at least
    /// one non-positive condition. KnockBack and HPDrain always count.
    /// </summary>
    private bool IsEffectiveAdditionalEffect(AttackAdditionalEffect effect) {
      switch (effect) {
        case AttackAdditionalEffect.None:         return false;
        case AttackAdditionalEffect.Refresh:      return conditions.Any(cond => !cond.IsPositive);
        case AttackAdditionalEffect.KnockBack:    return true;
        case AttackAdditionalEffect.Paralysis:    return !conditions.Contains(ConditionKind.Paralysis);
        case AttackAdditionalEffect.Stone:        return !conditions.Contains(ConditionKind.Stone);
        case AttackAdditionalEffect.Ice:          return !conditions.Contains(ConditionKind.Ice);
        case AttackAdditionalEffect.Bind:         return !conditions.Contains(ConditionKind.Binding);
        case AttackAdditionalEffect.Hole:         return !conditions.Contains(ConditionKind.PitIn);
        case AttackAdditionalEffect.Regeneration: return !conditions.Contains(ConditionKind.Regeneration);
        case AttackAdditionalEffect.Poison:       return !conditions.Contains(ConditionKind.Poison);
        case AttackAdditionalEffect.Fire:         return !conditions.Contains(ConditionKind.Fire);
        case AttackAdditionalEffect.AtkBuff:      
        case AttackAdditionalEffect.AtkBuff2:     
        case AttackAdditionalEffect.AtkBuff3:     return !conditions.Contains(ConditionKind.AtkBuff);
        case AttackAdditionalEffect.DefBuff:      
        case AttackAdditionalEffect.DefBuff2:     
        case AttackAdditionalEffect.DefBuff3:     return !conditions.Contains(ConditionKind.DefBuff);
        case AttackAdditionalEffect.MDefBuff:     
        case AttackAdditionalEffect.MDefBuff2:    
        case AttackAdditionalEffect.MDefBuff3:    return !conditions.Contains(ConditionKind.MDefBuff);
        case AttackAdditionalEffect.SpeedBuff:    
        case AttackAdditionalEffect.SpeedBuff2:   
        case AttackAdditionalEffect.SpeedBuff3:   return !conditions.Contains(ConditionKind.SpeedBuff);
        case AttackAdditionalEffect.AtkDebuff:    
        case AttackAdditionalEffect.AtkDebuff2:   
        case AttackAdditionalEffect.AtkDebuff3:   return !conditions.Contains(ConditionKind.AtkDebuff);
        case AttackAdditionalEffect.DefDebuff:    
        case AttackAdditionalEffect.DefDebuff2:   
        case AttackAdditionalEffect.DefDebuff3:   return !conditions.Contains(ConditionKind.DefDebuff);
        case AttackAdditionalEffect.MDefDebuff:   
        case AttackAdditionalEffect.MDefDebuff2:  
        case AttackAdditionalEffect.MDefDebuff3:  return !conditions.Contains(ConditionKind.MDefDebuff);
        case AttackAdditionalEffect.SpeedDebuff:  
        case AttackAdditionalEffect.SpeedDebuff2: 
        case AttackAdditionalEffect.SpeedDebuff3: return !conditions.Contains(ConditionKind.SpeedDebuff);
        case AttackAdditionalEffect.LongArch:     return !conditions.Contains(ConditionKind.LongArch);
        case AttackAdditionalEffect.HPDrain:      return true;
        default:                                  return false;
      }
    }

    private static Direction? GetZone(Priratix.Location location) {
      // X is checked before Y, so the corner (-2,-2) belongs to Left and (2,2) to Right. Cells
      // inside the player zone give null.
      if (location.X < -1) return Direction.Left;
      else if (location.Y < -1) return Direction.Up;
      else if (location.X > 1) return Direction.Right;
      else if (location.Y > 1) return Direction.Down;
      else return null;
    }

    /// <summary>
    /// エネミーからこのユニットまでの間に障害物があるかどうか調べます.
    /// </summary>
    protected Unit DetectObstacle(Enemy enemy) {
      // Phase one follows the enemy's facing in a straight line while outside the player zone.
      // Phase two continues inside the zone, and for small units re-aims each step toward this
      // unit through the enemy's SelectDirection. Null means the path reaches this unit first,
      // otherwise the first other obstacle is returned. Both phases share one 100-step limit,
      // after which an exception is thrown.
      var loc = enemy.Location;
      var direction = enemy.Direction;
      var limit = 0;
      while (loc.X < -1 || loc.X > 1 || loc.Y < -1 || loc.Y > 1) {
        var obs = GetObstacles(enemy, loc, direction);
        if (!obs.IsEmpty()) {
          if (obs.Contains(this)) return null;
          else return obs.First();
        }
        loc = Priratix.Location.AddDirection(loc, direction);
        if (++limit >= 100) throw new InvalidOperationException(enemy.ToString() + " から " + ToString() + " までの間に障害物があるかどうか調べられません.");
      }
      while (true) {
        if (Property.size == UnitSize.Small) {
          direction = LocationUtility.CalcDirection(loc, Location, dirs => enemy.SelectDirection(dirs));
        }
        var obs = GetObstacles(enemy, loc, direction);
        if (!obs.IsEmpty()) {
          if (obs.Contains(this)) return null;
          else return obs.First();
        }
        loc = Priratix.Location.AddDirection(loc, direction);
        if (++limit >= 100) throw new InvalidOperationException(enemy.ToString() + " から " + ToString() + " までの間に障害物があるかどうか調べられません.");
      }
    }

    #endregion

    #region Supply

    /// <summary>ユニットの種類が指定したカテゴリと合致しているかどうかをテストします.</summary>
    public abstract bool TestUnitCategory(Unit unit, UnitCategoryMask category);

    #endregion

    #region その他

    public override string ToString() {
      // Needs a property, because it reads prop.symbol.
      return this.GetType().Name + ": " + prop.symbol;
    }

    #endregion

    #endregion

    #region ネストしたクラス

    /// <summary>
    /// Holds one slot per ConditionKind, 17 in all, indexed by the kind's value. Slots may hold
    /// inactive conditions, while mask and count track only the active ones. Enumeration skips
    /// empty and inactive slots.
    /// </summary>
    private class ConditionList : IEnumerable, IEnumerable<UnitCondition>, IConditionList {
      private UnitCondition[] list = new UnitCondition[17];
      private ConditionMask mask;
      private int count;

      public event Action<ConditionKind> Added;
      public event Action<ConditionMask> Removed;

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        foreach (var cond in list) {
          if (cond == null || !cond.IsActive) continue;
          yield return cond;
        }
      }

      [DebugEntity(Caption = "要素数", Order = 100)]
      public int ActiveCount {
        get { return count; }
      }

      public ConditionMask ActiveMask {
        get { return mask; }
      }

      public bool Contains(ConditionKind kind) {
        // Reads the active mask, so a stored but inactive condition is not counted.
        return (mask & (ConditionMask)(1 << (int)kind)) != 0;
      }

      /// <summary>
      /// Binding, PitIn, Paralysis, Stone, Ice and LongArch ignore level and use fixed values of 3,
      /// 5 or 10. Unknown kinds throw.
      /// </summary>
      public void Add(ConditionKind kind, int chargeCount, int level) {
        switch (kind) {
          case ConditionKind.Poison:       Add(new Poison(owner, chargeCount, level));        break;
          case ConditionKind.Fire:         Add(new Fire(owner, chargeCount, level));          break;
          case ConditionKind.Regeneration: Add(new Regeneration(owner, chargeCount, level));  break;
          case ConditionKind.Binding:      Add(new Binding(owner, chargeCount, 3.0f));        break;
          case ConditionKind.PitIn:        Add(new PitIn(owner, chargeCount, 5.0f));          break;
          case ConditionKind.Paralysis:    Add(new Paralysis(owner, chargeCount, 3.0f));      break;
          case ConditionKind.Stone:        Add(new Stone(owner, chargeCount, 3.0f));          break;
          case ConditionKind.Ice:          Add(new Ice(owner, chargeCount, 3.0f));            break;
          case ConditionKind.AtkBuff:      Add(new AtkBuff(owner, chargeCount, level));       break;
          case ConditionKind.AtkDebuff:    Add(new AtkDebuff(owner, chargeCount, level));     break;
          case ConditionKind.DefBuff:      Add(new DefBuff(owner, chargeCount, level));       break;
          case ConditionKind.DefDebuff:    Add(new DefDebuff(owner, chargeCount, level));     break;
          case ConditionKind.MDefBuff:     Add(new MDefBuff(owner, chargeCount, level));      break;
          case ConditionKind.MDefDebuff:   Add(new MDefDebuff(owner, chargeCount, level));    break;
          case ConditionKind.SpeedBuff:    Add(new SpeedBuff(owner, chargeCount, level));     break;
          case ConditionKind.SpeedDebuff:  Add(new SpeedDebuff(owner, chargeCount, level));   break;
          case ConditionKind.LongArch:     Add(new LongArch(owner, chargeCount, 10f));        break;
          default: throw new ArgumentException("kind");
        }
      }

      [DebugEntity(Caption = "追加", Order = 110)]
      public void Add(ConditionMask mask, int chargeCount, int level) {
        // Bit i of the mask maps to kind i, for the 17 slots.
        var kindsCount = list.Length;
        for (var i = 0; i < kindsCount; ++i) {
          if ((mask & (ConditionMask)(1 << i)) == 0) continue;
          Add((ConditionKind)i, chargeCount, level);
        }
      }

      /// <summary>
      /// Finished conditions are dropped. An existing inverse kind is removed first. A free slot
      /// stores the new condition and fires callbacks only if it is already active. Otherwise the
      /// stored one keeps the higher level. A charging one adds the new charges and fires callbacks
      /// if that activates it. An active positive one takes the longer remaining time, and in every
      /// other case the new object is discarded.
      /// </summary>
      public void Add(UnitCondition condition) {
        if (condition == null || condition.IsFinished) return;
        if (condition.InverseCondition != null) {
          var contradict = this[condition.InverseCondition.Value];
          if (contradict != null) Remove(condition.InverseCondition.Value);
        }
        var current = this[condition.Kind];
        if (current == null) {
          list[(int)condition.Kind] = condition;
          if (condition.IsActive) {
            mask |= (ConditionMask)(1 << (int)condition.Kind);
            ++count;
            if (onAdd != null) onAdd(condition.Kind);
            if (Added != null) Added(condition.Kind);
          }
        } else {
          if (current.Level < condition.Level) current.Level = condition.Level;
          if (current.IsCharging) {
            current.ChargeCount += condition.ChargeCount;
            if (current.IsActive) {
              mask |= (ConditionMask)(1 << (int)current.Kind);
              ++count;
              if (onAdd != null) onAdd(current.Kind);
              if (Added != null) Added(current.Kind);
            }
          } else if (current.IsActive && current.IsPositive) {
            if (current.RemainingTime < condition.RemainingTime) current.RemainingTime = condition.RemainingTime;
          }
        }
      }

      [DebugEntity(Caption = "削除", Order = 120)]
      public void Remove(ConditionKind kind) {
        Remove((ConditionMask)(1 << (int)kind));
      }

      public void Remove(ConditionMask mask) {
        // Empty slots are skipped. The count drops only for active entries, and a single callback
        // pair receives every cleared slot, active or not.
        if (mask == ConditionMask.None) return;
        var removed = ConditionMask.None;
        var kindsCount = list.Length;
        for (var i = 0; i < kindsCount; ++i) {
          if ((mask & (ConditionMask)(1 << i)) == 0) continue;
          if (list[i] == null) continue;
          if (list[i].IsActive) {
            this.mask &= ~(ConditionMask)(1 << i);
            --count;
          }
          list[i] = null;
          removed |= (ConditionMask)(1 << i);
        }
        if (removed != ConditionMask.None) {
          if (onRemove != null) onRemove(removed);
          if (Removed != null) Removed(removed);
        }
      }

      public void Remove(Func<UnitCondition, bool> predicate) {
        // The predicate also sees inactive stored conditions.
        var removed = ConditionMask.None;
        var kindsCount = list.Length;
        for (var i = 0; i < kindsCount; ++i) {
          if (list[i] == null) continue;
          if (!predicate(list[i])) continue;
          if (list[i].IsActive) {
            this.mask &= ~(ConditionMask)(1 << i);
            --count;
          }
          list[i] = null;
          removed |= (ConditionMask)(1 << i);
        }
        if (removed != ConditionMask.None) {
          if (onRemove != null) onRemove(removed);
          if (Removed != null) Removed(removed);
        }
      }

      [DebugEntity(Caption = "クリア", Order = 130)]
      public void Clear() {
        // Clears every slot through the mask path, so one combined removal notice is raised.
        Remove(ConditionMask.All);
      }

      public UnitCondition this[ConditionKind kind] {
        // May return an inactive condition, or null for an empty slot.
        get { return list[(int)kind]; }
      }

      public IEnumerator<UnitCondition> GetEnumerator() {
        foreach (var cond in list) {
          if (cond == null || !cond.IsActive) continue; 
          yield return cond;
        }
      }

      #region private

      /// <summary>
      /// Passed to conditions built from a kind or a mask.
      /// </summary>
      private Unit owner;
      private Action<ConditionKind> onAdd;
      private Action<ConditionMask> onRemove;

      public ConditionList(Unit owner, Action<ConditionKind> onAdd, Action<ConditionMask> onRemove) {
        this.owner = owner;
        this.onAdd = onAdd;
        this.onRemove = onRemove;
      }

      public void Update() {
        // Ticks every stored condition and rebuilds mask and count from scratch. Only a change
        // from active to inactive raises removal callbacks here. Finished entries are dropped,
        // while inactive unfinished ones stay stored.
        var newMask = ConditionMask.None;
        var newCount = 0;
        var kindsCount = list.Length;
        for (var i = 0; i < kindsCount; ++i) {
          if (list[i] == null) continue;
          var cond = list[i];
          var oldActive = cond.IsActive;
          cond.Update();
          if (cond.IsActive) {
            newMask |= (ConditionMask)(1 << i);
            ++newCount;
          } else {
            if (oldActive && onRemove != null) onRemove((ConditionMask)(1 << i));
            if (oldActive && Removed != null) Removed((ConditionMask)(1 << i));
            if (cond.IsFinished) list[i] = null;
          }
        }
        mask = newMask;
        count = newCount;
      }

      #endregion
    }

    /// <summary>
    /// Public face of the condition list, exposed through Unit.Conditions.
    /// </summary>
    public interface IConditionList : IEnumerable, IEnumerable<UnitCondition> {
      event Action<ConditionKind> Added;
      event Action<ConditionMask> Removed;
      int ActiveCount { get; }
      ConditionMask ActiveMask { get; }
      bool Contains(ConditionKind kind);
      void Add(ConditionKind kind, int chargeCount, int level);
      void Add(ConditionMask mask, int chargeCount, int level);
      void Add(UnitCondition condition);
      void Remove(ConditionKind kind);
      void Remove(ConditionMask mask);
      void Remove(Func<UnitCondition, bool> predicate);
      void Clear();
      UnitCondition this[ConditionKind kind] { get; }
    }

    #endregion
  }
}
