namespace Forest.VictoryConditions
{
	/// <summary>
	/// Victory condition: killing a certain count of enemies by female units.
	/// </summary>
	public class DefeatByFemale: VictoryCondition
	{
		private UnitProperty target;
		private int count;

		// Count of ally unit's kill.
		private int current;

		/// <summary>
		/// Initializes a new instance of the <see cref="Forest.VictoryConditions.DefeatByFemale"/> class.
		/// </summary>
		/// <param name="target">Target.</param>
		/// <param name="count">Count.</param>
		public DefeatByFemale(UnitProperty target, int count)
		{
			this.target = target;
			this.count = count;
			this.current = 0;
		}
		
		/// <summary>
		/// Get value, whether condition is passed.
		/// </summary>
		/// <value>true if passed.</value>
		public override bool IsPassed { get { return current >= count; } }

		/// <summary>
		/// Called by GameManager when wave begins.
		/// </summary>
		public override void OnBeginWave()
		{
			// Only enemies whose property equals target when the wave begins are hooked, so count
			// applies to that kind alone.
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
			// Only the hit that takes HP from above zero to zero or below counts.
			if (unit.Hp > 0) return;
			if(attacker == null || damage <= 0 || prevHp <= 0) return;
			// Only player characters and traps are credited. Kills by other units are ignored.
			if (!(attacker is PlayerCharacter || attacker is Trap)) return;

			// Gender is read from the attacker itself. A trap's own gender is used, not its
			// owner's.
			if (attacker.Property.gender != Gender.Female) return;

			this.current++;
		}

	}
}
