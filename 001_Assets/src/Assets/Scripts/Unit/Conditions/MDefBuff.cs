namespace Forest.Conditions
{
	/// <summary>
	/// 魔法防御バフ.
	/// </summary>
	public class MDefBuff : UnitCondition
	{
		public MDefBuff(Unit owner, int chargeCount, int level) : base(owner, chargeCount, 15.0f, level)
		{
		}

		public override ConditionKind Kind {
			get {
				return ConditionKind.MDefBuff;
			}
		}

		/// <summary>
		/// 相反の状態異常.
		/// </summary>
		public override ConditionKind? InverseCondition {
			get {
				return ConditionKind.MDefDebuff;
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
			status.MDef = status.MDef * (Level * 25 + 125) / 100;
		}
	}
}
