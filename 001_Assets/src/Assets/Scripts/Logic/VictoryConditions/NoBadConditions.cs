namespace Forest.VictoryConditions
{
	/// <summary>
	/// Victory condition: no bad conditions on player's party.
	/// </summary>
	public class NoBadConditions: VictoryCondition
	{
		// Whether a bad condition was added to a party member.
		private bool failure;

		/// <summary>
		/// Initializes a new instance of the <see cref="Forest.VictoryConditions.NoBadConditions"/> class.
		/// </summary>
		public NoBadConditions()
		{
			this.failure = false;

			// Subscribes in the constructor, so only members in the party at construction are
			// watched. GameManager.Instance must already hold the party.
			foreach (var pc in GameManager.Instance.Party.Members) {
				pc.ConditionAdded += OnConditionAdded;
			}
		}

		/// <summary>
		/// Get value, whether condition is passed.
		/// </summary>
		/// <value>true if passed.</value>
		public override bool IsPassed { get { return !failure; } }

		/// <summary>
		/// Called by GameManager when game ends.
		/// </summary>
		public override void OnEndGame()
		{
			foreach (var pc in GameManager.Instance.Party.Members) {
				pc.ConditionAdded -= OnConditionAdded;
			}
		}

		/// <summary>
		/// Handler of condition added to player's unit.
		/// </summary>
		/// <param name="unit">Unit the condition is added to.</param>
		/// <param name="condition">Added kind of condition.</param>
		void OnConditionAdded(Unit unit, ConditionKind condition)
		{
			// A single non-positive condition on any watched member fails this for good. Nothing
			// resets failure.
			if (!unit.Conditions[condition].IsPositive) {
				this.failure = true;
			}
		}

	}
}
