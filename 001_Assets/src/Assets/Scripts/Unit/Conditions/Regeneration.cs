namespace Forest.Conditions
{
	/// <summary>
	/// 再生.
	/// </summary>
	public class Regeneration : UnitCondition
	{
		public Regeneration(Unit owner, int chargeCount, int level) : base(owner, chargeCount, 10.0f, level)
		{
		}

		public override ConditionKind Kind {
			get {
				return ConditionKind.Regeneration;
			}
		}

		public override bool IsPositive {
			get {
				return true;
			}
		}

		/// <summary>
		/// 毎秒 HP 上限の 5% × レベルを回復します.
		/// </summary>
		protected override void OnTick()
		{
			Owner.Heal(null, null, Priratix.Utility.Clamp(Owner.Status.MaxHp * Level * 5 / 100, 1, 9999));
		}
	}
}
