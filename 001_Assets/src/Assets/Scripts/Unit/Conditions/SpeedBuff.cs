namespace Forest.Conditions
{
	/// <summary>
	/// 速度バフ.
	/// </summary>
	public class SpeedBuff : UnitCondition
	{
		public SpeedBuff(Unit owner, int chargeCount, int level) : base(owner, chargeCount, 15.0f, level)
		{
		}

		public override ConditionKind Kind {
			get {
				return ConditionKind.SpeedBuff;
			}
		}

		/// <summary>
		/// 相反の状態異常.
		/// </summary>
		public override ConditionKind? InverseCondition {
			get {
				return ConditionKind.SpeedDebuff;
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
			status.Speed = status.Speed * (Level * 25 + 125) / 100f;
			status.AtkSpan = status.AtkSpan * 100f / (Level * 25 + 125);
		}
	}
}
