namespace Forest.Conditions
{
	/// <summary>
	/// 麻痺.
	/// </summary>
	public class Paralysis : UnitCondition
	{
		public Paralysis(Unit owner, int chargeCount, float time) : base(owner, chargeCount, time, 1)
		{
		}

		public override ConditionKind Kind {
			get {
				return ConditionKind.Paralysis;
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

		public override bool ForbidsTurning {
			get {
				return true;
			}
		}

		public override bool ForbidsWalking {
			get {
				return true;
			}
		}
	}
}
