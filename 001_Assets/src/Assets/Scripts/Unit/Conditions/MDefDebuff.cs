namespace Forest.Conditions
{
	/// <summary>
	/// 魔法防御デバフ.
	/// </summary>
	public class MDefDebuff : UnitCondition
	{
		public MDefDebuff(Unit owner, int chargeCount, int level) : base(owner, chargeCount, 10.0f, level)
		{
		}

		public override ConditionKind Kind {
			get {
				return ConditionKind.MDefDebuff;
			}
		}

		/// <summary>
		/// 相反の状態異常.
		/// </summary>
		public override ConditionKind? InverseCondition {
			get {
				return ConditionKind.MDefBuff;
			}
		}

		public override bool IsPositive {
			get {
				return false;
			}
		}

		/// <summary>
		/// 補正後のステータスにします.
		/// </summary>
		public override void AdjustStatus(ref UnitStatus status)
		{
			status.MDef = status.MDef * (95 - Level * 15) / 100;
		}
	}
}
