namespace Forest.Conditions
{
	/// <summary>
	/// 落とし穴.
	/// </summary>
	public class PitIn : UnitCondition
	{
		public PitIn(Unit owner, int chargeCount, float time) : base(owner, chargeCount, time, 1)
		{
		}

		public override ConditionKind Kind {
			get {
				return ConditionKind.PitIn;
			}
		}

		public override bool IsPositive {
			get {
				return false;
			}
		}

		public override bool ForbidsAttacking {
			get {
				return true;
			}
		}

		public override bool ForbidsWalking {
			get {
				return true;
			}
		}

		public override bool ForbidsSliding {
			get {
				return true;
			}
		}
	}
}
