using System.Collections.Generic;
using System.Linq;
using Priratix;

namespace Forest {
  /// <summary>
  /// 自陣 (3×3) に並ぶパーティメンバーです.
  /// </summary>
  public class PlayerCharacter : Unit {
    private bool isPinch;

    [DebugEntity(Caption = "ピンチかどうか", Order = 163)]
    public override bool IsPinch {
      get { return isPinch; }
      protected set { isPinch = value; }
    }

    /// <summary>毎フレームごとの更新処理を行います.</summary>
    public override void Update() {
      base.Update();
      if (View != null) UpdatePinch();
    }

    /// <summary>複数の候補から向きを選びます. 今の向きが候補にあればそれを選びます.</summary>
    public Direction SelectDirection(Direction[] candidates) {
      return candidates.Contains(Direction) ? Direction : candidates[0];
    }

    /// <summary>Enemy は敵, パーティメンバーは味方です.</summary>
    public override bool TestUnitCategory(Unit unit, UnitCategoryMask category) {
      if (unit is Enemy) return (category & UnitCategoryMask.Enemy) != 0;
      return unit is PlayerCharacter && (category & UnitCategoryMask.Ally) != 0;
    }

    /// <summary>ピンチ状態を更新します.</summary>
    protected virtual void UpdatePinch() {}

    /// <summary>攻撃できる相手がいなければ罠を建造します.</summary>
    protected override bool UpdateAttack() {
      if (base.UpdateAttack()) return true;
      if (AttackTimer > 0 || Generation.Trap == null) return false;
      return BuildTrap();
    }

    /// <summary>4 方向の攻撃範囲から, 攻撃優先度に従って向きを選びます.</summary>
    protected override IEnumerable<Location> GetAttackTargets(out Direction dir) {
      if (!AutoDirectionChangeMode) return base.GetAttackTargets(out dir);
      var range = Status.AttackRange;
      var locations = new IEnumerable<Location>[4];
      for (var i = 0; i < 4; ++i) locations[i] = RangeFilter.Filter(this, (Direction)i, range).ToList();
      var selected = AttackPrioritizer.Select(this, locations);
      dir = selected ?? Direction;
      return selected == null ? null : locations[(int)selected.Value];
    }

    /// <summary>自分を通る縦と横の列のうち, 同じクラスの 3 人で揃った列の数を返します.</summary>
    protected override int GetBingoLevel() {
      var board = GameManager.Instance.GameBoard;
      if (board == null || !IsActive || !IsOnThePlayerZone) return 0;
      var level = 0;
      if (IsBingoLine(board, new Location(-1, Location.Y), Direction.Right)) ++level;
      if (IsBingoLine(board, new Location(Location.X, -1), Direction.Down)) ++level;
      return level;
    }

    private bool IsBingoLine(GameBoard board, Location loc, Direction dir) {
      for (var i = 0; i < GameBoard.BoardSize; ++i) {
        var member = board.GetPlayerCharacter(loc);
        if (member == null || !member.IsActive || member.Property.Class != Property.Class) return false;
        loc = Location.AddDirection(loc, dir);
      }
      return true;
    }
  }
}
