/*
 * Attack buff condition that raises damage dealt, names AtkDebuff as its inverse and counts as
 * positive.
 */
namespace Forest.Conditions
{
	/// <summary>
	/// 攻撃バフ.
	/// </summary>
	public class AtkBuff : UnitCondition
	{
		/// <summary>
		/// Uses a duration of 15.0 when no time is given.
		/// </summary>
		public AtkBuff(Unit owner, int chargeCount, int level) : base(owner, chargeCount, 15.0f, level)
		{
		}
		
		public AtkBuff(Unit owner, int chargeCount, float time, int level) : base(owner, chargeCount, time, level)
		{
		}

		public override ConditionKind Kind {
			get {
				return ConditionKind.AtkBuff;
			}
		}

		/// <summary>
		/// 相反の状態異常.
		/// </summary>
		public override ConditionKind? InverseCondition {
			get {
				return ConditionKind.AtkDebuff;
			}
		}

		public override bool IsPositive {
			get {
				return true;
			}
		}

		/// <summary>
		/// 補正後のダメージを返します.
		/// </summary>
		public override int AdjustAttackDamage(Unit attacker, Unit defender, int damage) {
			// Integer math: level 1 gives 150 percent, so 10 damage becomes 15; level 0 gives 125
			// percent.
			return damage * (Level * 25 + 125) / 100;
		}
	}
}
