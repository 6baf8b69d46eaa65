/*
 * Attack debuff condition that lowers damage dealt, names AtkBuff as its inverse and counts as
 * negative.
 */
namespace Forest.Conditions
{
	/// <summary>
	/// 攻撃デバフ.
	/// </summary>
	public class AtkDebuff : UnitCondition
	{
		/// <summary>
		/// Uses a duration of 10.0 when no time is given.
		/// </summary>
		public AtkDebuff(Unit owner, int chargeCount, int level) : base(owner, chargeCount, 10.0f, level)
		{
		}
		
		public AtkDebuff(Unit owner, int chargeCount, float time, int level) : base(owner, chargeCount, time, level)
		{
		}

		public override ConditionKind Kind {
			get {
				return ConditionKind.AtkDebuff;
			}
		}

		/// <summary>
		/// 相反の状態異常.
		/// </summary>
		public override ConditionKind? InverseCondition {
			get {
				return ConditionKind.AtkBuff;
			}
		}

		public override bool IsPositive {
			get {
				return false;
			}
		}

		/// <summary>
		/// 補正後のダメージを返します.
		/// </summary>
		public override int AdjustAttackDamage(Unit attacker, Unit defender, int damage)
		{
			// Level 1 keeps 80 percent, so 10 damage becomes 8; from level 7 up the factor is
			// negative.
			damage = damage * (95 - Level * 15) / 100;
			// Damage never drops below 1, whatever the level.
			return damage >= 1 ? damage : 1;
		}
	}
}
