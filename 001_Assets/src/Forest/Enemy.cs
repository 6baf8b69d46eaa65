using System;
using System.Linq;
using UnityEngine;
using Priratix;

namespace Forest {
  /// <summary>
  /// 敵です. 出現を待ってから自分のレーンを進み, 自陣に入ったら姫へ向かいます.
  /// </summary>
  public class Enemy : Unit {
    private int index;
    private bool activated;

    /// <param name="index">レベル全体での出現順.</param>
    public Enemy(int index) {
      this.index = index;
    }

    /// <summary>出現したときに呼ばれます.</summary>
    public event Action<Enemy> Activated;

    /// <summary>レベル全体での出現順を取得します.</summary>
    public int Index {
      get { return index; }
    }

    [DebugEntity(Caption = "出現待ち時間", Order = 1000)]
    public float WaitTimer { get; set; }

    /// <summary>出現していて HP が残っているかどうかを取得します.</summary>
    public override bool IsActive {
      get { return activated && !IsDead; }
    }

    /// <summary>毎フレームごとの更新処理を行います.</summary>
    public override void Update() {
      if (IsDead) return;
      if (!activated) {
        WaitTimer -= Time.deltaTime;
        if (WaitTimer > 0) return;
        activated = true;
        if (Activated != null) Activated(this);
        GameManager.Instance.ResetSituation();
      }
      base.Update();
      UpdateMove();
    }

    /// <summary>複数の候補から向きを選びます. 今の向きが候補にあればそれを選びます.</summary>
    public Direction SelectDirection(Direction[] candidates) {
      return candidates.Contains(Direction) ? Direction : candidates[0];
    }

    /// <summary>パーティメンバーと罠は敵, Enemy は味方です.</summary>
    public override bool TestUnitCategory(Unit unit, UnitCategoryMask category) {
      if (unit is Enemy) return (category & UnitCategoryMask.Ally) != 0;
      return (category & UnitCategoryMask.Enemy) != 0;
    }

    /// <summary>居る領域の地形でステータスを補正します.</summary>
    protected override UnitStatus AdjustStatus(UnitStatus baseStatus) {
      var stat = base.AdjustStatus(baseStatus);
      var zone = Zone;
      var level = GameManager.Instance.LevelInfo;
      if (Property != null && zone != null && level != null) AdjustStatusByTerrain(ref stat, level.terrain[(int)zone.Value]);
      return stat;
    }

    /// <summary>戦っていなくて前が空いていれば 1 セル進みます.</summary>
    private void UpdateMove() {
      if (IsWalking || IsFighting || (View != null && View.IsAttacking)) return;
      if (Conditions.Any(cond => cond.IsActive && cond.ForbidsWalking)) return;
      if (IsOnThePlayerZone && Property.size == UnitSize.Small) {
        var princess = GameManager.Instance.Party.ActiveMembers.OfType<Princess>().FirstOrDefault();
        if (princess != null) Direction = LocationUtility.CalcDirection(Location, princess.Location, SelectDirection);
      }
      if (GetObstacles().IsEmpty()) Walk();
    }
  }
}
