namespace Forest.Conditions
{
	/// <summary>
	/// 防御バフ.
	/// </summary>
	public class DefBuff : UnitCondition
	{
		public DefBuff(Unit owner, int chargeCount, int level) : base(owner, chargeCount, 15.0f, level)
		{
		}

		public override ConditionKind Kind {
			get {
				return ConditionKind.DefBuff;
			}
		}

		/// <summary>
		/// 相反の状態異常.
		/// </summary>
		public override ConditionKind? InverseCondition {
			get {
				return ConditionKind.DefDebuff;
			}
		}

		public override bool IsPositive {
			get {
				return true;
			}
		}

		/// <summary>
		/// 補正後のステータスにします.
		/// </summary>
		public override void AdjustStatus(ref UnitStatus status)
		{
			status.Def = status.Def * (Level * 25 + 125) / 100;
		}
	}
}
