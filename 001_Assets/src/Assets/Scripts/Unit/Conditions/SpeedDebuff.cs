namespace Forest.Conditions
{
	/// <summary>
	/// 速度デバフ.
	/// </summary>
	public class SpeedDebuff : UnitCondition
	{
		public SpeedDebuff(Unit owner, int chargeCount, int level) : base(owner, chargeCount, 10.0f, level)
		{
		}

		public override ConditionKind Kind {
			get {
				return ConditionKind.SpeedDebuff;
			}
		}

		/// <summary>
		/// 相反の状態異常.
		/// </summary>
		public override ConditionKind? InverseCondition {
			get {
				return ConditionKind.SpeedBuff;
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
			status.Speed = status.Speed * (95 - Level * 15) / 100f;
			status.AtkSpan = status.AtkSpan * 100f / (95 - Level * 15);
		}
	}
}
