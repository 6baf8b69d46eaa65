namespace Forest.VictoryConditions
{
	/// <summary>
	/// Victory condition: killing all of a certain kind of enemy.
	/// </summary>
	public class DefeatAll: VictoryCondition
	{
		private ClassProperty @class;
		private UnitProperty target;

		// Whether a target was killed by another class.
		private bool failure;

		/// <summary>
		/// Initializes a new instance of the <see cref="Forest.VictoryConditions.DefeatAll"/> class.
		/// </summary>
		/// <param name="@class">Ally unit class.</param>
		/// <param name="target">Target.</param>
		public DefeatAll(ClassProperty @class, UnitProperty target)
		{
			this.@class = @class;
			this.target = target;
			// Starts out passing and can only turn to failed, never back. If no target is killed,
			// the condition holds.
			this.failure = false;
		}
		
		/// <summary>
		/// Get value, whether condition is passed.
		/// </summary>
		/// <value>true if passed.</value>
		public override bool IsPassed { get { return !failure; } }

		/// <summary>
		/// Called by GameManager when wave begins.
		/// </summary>
		public override void OnBeginWave()
		{
			// Only targets that are present at wave start are watched.
			foreach (var enemy in GameManager.Instance.Enemies) {
				if (this.target != enemy.Property) continue;
				enemy.Damaged += OnDamaged;
			}
		}

		/// <summary>
		/// Called by GameManager when wave ends.
		/// </summary>
		public override void OnEndWave()
		{
			foreach (var enemy in GameManager.Instance.Enemies) {
				if (this.target != enemy.Property) continue;
				enemy.Damaged -= OnDamaged;
			}
		}

		/// <summary>
		/// Handler of damaged. To check defeat condition, called by target unit.
		/// </summary>
		/// <param name="unit">Damaged unit.</param>
		/// <param name="attacker">Attacking unit.</param>
		/// <param name="attackProp">Attack property of attacker.</param>
		/// <param name="damage">Total damage.</param>
		/// <param name="prevHp">HP amount of damaged unit before damaged.</param>
		/// <param name="isCounter">If set to <c>true</c> is counter.</param>
		void OnDamaged(Unit unit, Unit attacker, AttackProperty attackProp, int damage, int prevHp, bool isCounter)
		{
			if (unit.Hp > 0) return;
			if (attacker == null || damage <= 0 || prevHp <= 0) return;
			if (!(attacker is PlayerCharacter || attacker is Trap)) return;

			// A target killed by a player character of another class fails the condition. For a
			// trap, the owner is judged instead. A trap whose owner is not a PlayerCharacter never
			// fails it.
			if (this.@class != attacker.Property.Class) {
				if (attacker is Trap) {
					attacker = ((Trap)attacker).OwnerUnit;
					if (attacker is PlayerCharacter && this.@class != attacker.Property.Class) {
						this.failure = true;
					}
				} else {
					this.failure = true;
				}
			}
		}

	}
}
