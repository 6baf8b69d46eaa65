namespace Forest.Conditions
{
	/// <summary>
	/// 氷結.
	/// </summary>
	public class Ice : UnitCondition
	{
		public Ice(Unit owner, int chargeCount, float time) : base(owner, chargeCount, time, 1)
		{
		}

		public override ConditionKind Kind {
			get {
				return ConditionKind.Ice;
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

		public override bool ForbidsSliding {
			get {
				return true;
			}
		}
	}
}
