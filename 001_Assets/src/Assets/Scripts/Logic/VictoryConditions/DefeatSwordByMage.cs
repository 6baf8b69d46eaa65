namespace Forest.VictoryConditions
{
	/// <summary>
	/// Victory condition: an enemy swordsman is killed by a swordsman.
	/// </summary>
	public class DefeatSwordByMage: VictoryCondition
	{
		// Whether the condition is passed.
		private bool pass;

		/// <summary>
		/// Initializes a new instance of the <see cref="Forest.VictoryConditions.DefeatSwordByMage"/> class.
		/// </summary>
		public DefeatSwordByMage()
		{
			// Once set, pass stays true for the rest of the game. Nothing resets it.
			this.pass = false;
		}

		/// <summary>
		/// Get value, whether condition is passed.
		/// </summary>
		/// <value>true if passed.</value>
		public override bool IsPassed { get { return pass; } }

		/// <summary>
		/// Called by GameManager when wave begins.
		/// </summary>
		public override void OnBeginWave()
		{
			// Only enemies with class name "sword" that are present at wave start are watched.
			foreach (var enemy in GameManager.Instance.Enemies) {
				if (enemy.Property.Class.name != "sword") continue;
				enemy.Damaged += OnDamaged;
			}
		}

		/// <summary>
		/// Called by GameManager when wave ends.
		/// </summary>
		public override void OnEndWave()
		{
			foreach (var enemy in GameManager.Instance.Enemies) {
				if (enemy.Property.Class.name != "sword") continue;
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
			// A null attacker, or a hit on a unit already down, is ignored.
			if (attacker == null || damage <= 0 || prevHp <= 0) return;
			
			// The attacker's class name must also be "sword". The attacker type is not checked, so
			// any unit with that class name qualifies.
			if (attacker.Property.Class.name == "sword") {
				pass = true;
			}
		}

	}
}
