using System.Linq;

namespace Forest.VictoryConditions
{
	/// <summary>
	/// Victory condition: only swordsmen and princesses.
	/// </summary>
	public class ContainsPrincessAndSword: VictoryCondition
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Forest.VictoryConditions.ContainsPrincessAndSword"/> class.
		/// </summary>
		public ContainsPrincessAndSword()
		{
		}

		/// <summary>
		/// Get value, whether condition is passed.
		/// </summary>
		/// <value>true if passed.</value>
		public override bool IsPassed {
			get {
                // All returns true for an empty party, so no members passes. Matching is by
                // symbol. A single member of any other class fails it.
                return GameManager.Instance.Party.Members.All(unit =>
                    unit.Property.Class.symbol == "sword" || unit.Property.Class.symbol == "princess"
                );
			}
		}
	}
}
