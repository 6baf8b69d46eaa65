namespace Forest.Conditions
{
	/// <summary>
	/// 遠射.
	/// </summary>
	public class LongArch : UnitCondition
	{
		public LongArch(Unit owner, int chargeCount, float time) : base(owner, chargeCount, time, 1)
		{
		}

		public override ConditionKind Kind {
			get {
				return ConditionKind.LongArch;
			}
		}

		public override bool IsPositive {
			get {
				return true;
			}
		}
	}
}
