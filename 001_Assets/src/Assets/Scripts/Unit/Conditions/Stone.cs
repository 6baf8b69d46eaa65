namespace Forest.Conditions
{
	/// <summary>
	/// 石化.
	/// </summary>
	public class Stone : UnitCondition
	{
		public Stone(Unit owner, int chargeCount, float time) : base(owner, chargeCount, time, 1)
		{
		}

		public override ConditionKind Kind {
			get {
				return ConditionKind.Stone;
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
