namespace Forest.VictoryConditions
{
	/// <summary>
	/// Victory condition: killing a certain count of enemies by a special attack effective against a unit group.
	/// </summary>
	public class DefeatBySpecialAttack: VictoryCondition
	{
		private UnitGroupMask group;
		private UnitProperty target;
		private int count;

		// Count of ally unit's kill.
		private int current;

		/// <summary>
		/// Initializes a new instance of the <see cref="Forest.VictoryConditions.DefeatBySpecialAttack"/> class.
		/// </summary>
		/// <param name="group">Unit group.</param>
		/// <param name="target">Target.</param>
		/// <param name="count">Count.</param>
		public DefeatBySpecialAttack(UnitGroupMask group, UnitProperty target, int count)
		{
			this.group = group;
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
			// Only kills of the target kind are watched, and only enemies present at wave start.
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
			if(attacker == null || damage <= 0 || prevHp <= 0) return;
			if (!(attacker is PlayerCharacter || attacker is Trap)) return;

			// Credited only to player characters and traps, and only when the killing attack is
			// effective against the slain unit.
			if (!this.IsCritical(unit, attackProp)) return;

			this.current++;
		}

		/// <summary>
		/// Determines whether attack is effective.
		/// </summary>
		/// <returns><c>true</c> if is critical; otherwise, <c>false</c>.</returns>
		/// <param name="target">Target.</param>
		/// <param name="attackProp">Attack property.</param>
		private bool IsCritical(Unit target, AttackProperty attackProp)
		{
			// With no attack property there are no specials, so the kill does not count.
			if (attackProp == null) return false;

			foreach (var special in attackProp.special) {
				// Three special values map to one group bit: 0 to 2 give bit 0, 3 to 5 give bit 1.
				// For example, special 7 gives 7 / 3 = 2, which is mask 4.
				var group = (UnitGroupMask)(1 << (int)special / 3);
				// This is equality, not overlap. The special's single bit must equal this.group
				// exactly, so a mask that combines several groups never matches.
				if (group != this.group) continue;

				var mask = target.Generation.group;
				// The slain unit must also belong to that group for the attack to count.
				if ((group & mask) != 0) return true;
			}

			return false;
		}

	}
}
