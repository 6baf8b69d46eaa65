namespace Forest.Conditions
{
	/// <summary>
	/// 防御デバフ.
	/// </summary>
	public class DefDebuff : UnitCondition
	{
		public DefDebuff(Unit owner, int chargeCount, int level) : base(owner, chargeCount, 10.0f, level)
		{
		}

		public override ConditionKind Kind {
			get {
				return ConditionKind.DefDebuff;
			}
		}

		/// <summary>
		/// 相反の状態異常.
		/// </summary>
		public override ConditionKind? InverseCondition {
			get {
				return ConditionKind.DefBuff;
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
			status.Def = status.Def * (95 - Level * 15) / 100;
		}
	}
}
