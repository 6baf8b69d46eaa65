namespace Forest.Conditions
{
	/// <summary>
	/// 炎上.
	/// </summary>
	public class Fire : UnitCondition
	{
		public Fire(Unit owner, int chargeCount, int level) : base(owner, chargeCount, 10.0f, level)
		{
		}

		public override ConditionKind Kind {
			get {
				return ConditionKind.Fire;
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
			DealSlipDamage("fireSlip");
		}
	}
}
