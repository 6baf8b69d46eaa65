using System.Linq;

namespace Forest.VictoryConditions
{
	/// <summary>
	/// Victory condition: all of the given conditions are passed.
	/// </summary>
	public class MultiCondition: VictoryCondition
	{
		VictoryCondition[] conditions;

		/// <summary>
		/// Initializes a new instance of the <see cref="Forest.VictoryConditions.MultiCondition"/> class.
		/// </summary>
		public MultiCondition(params VictoryCondition[] conditions)
		{
			// The array is kept as given. With no conditions All returns true, so an empty
			// MultiCondition always passes.
			this.conditions = conditions;
		}

		/// <summary>
		/// Get value, whether condition is passed.
		/// </summary>
		/// <value>true if passed.</value>
		public override bool IsPassed { get { return conditions.All(c => c.IsPassed); } }

		/// <summary>
		/// Called by GameManager when wave begins.
		/// </summary>
		public override void OnBeginWave()
		{
			// Children receive each hook in array order.
			foreach (var condition in conditions) {
				condition.OnBeginWave();
			}
		}

		/// <summary>
		/// Called by GameManager when wave ends.
		/// </summary>
		public override void OnEndWave()
		{
			foreach (var condition in conditions) {
				condition.OnEndWave();
			}
		}

		/// <summary>
		/// Called by GameManager when game ends.
		/// </summary>
		public override void OnEndGame()
		{
			// Each child releases its own handlers at game end.
			foreach (var condition in conditions) {
				condition.OnEndGame();
			}
		}

	}
}
