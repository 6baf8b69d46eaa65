namespace Forest.Conditions
{
	/// <summary>
	/// 拘束.
	/// </summary>
	public class Binding : UnitCondition
	{
		public Binding(Unit owner, int chargeCount, float time) : base(owner, chargeCount, time, 1)
		{
		}

		public override ConditionKind Kind {
			get {
				return ConditionKind.Binding;
			}
		}

		public override bool IsPositive {
			get {
				return false;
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
