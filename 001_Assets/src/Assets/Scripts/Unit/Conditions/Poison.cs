namespace Forest.Conditions
{
	/// <summary>
	/// 毒.
	/// </summary>
	public class Poison : UnitCondition
	{
		public Poison(Unit owner, int chargeCount, int level) : base(owner, chargeCount, 10.0f, level)
		{
		}

		public override ConditionKind Kind {
			get {
				return ConditionKind.Poison;
			}
		}

		public override bool IsPositive {
			get {
				return false;
			}
		}

		/// <summary>
		/// 毎秒スリップダメージを受けます.
		/// </summary>
		protected override void OnTick()
		{
			DealSlipDamage("poisonSlip");
		}
	}
}
