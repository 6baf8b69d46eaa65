using System.Linq;

namespace Forest.VictoryConditions
{
	/// <summary>
	/// Victory condition: contains all kinds of unit in player's party.
	/// Including Swordman, Armor, Archer, Mage, Engineer and Princess.
	/// </summary>
	public class ContainsAll: VictoryCondition
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Forest.VictoryConditions.ContainsAll"/> class.
		/// </summary>
		public ContainsAll()
		{
		}

		/// <summary>
		/// Get value, whether condition is passed.
		/// </summary>
		/// <value>true if passed.</value>
		public override bool IsPassed {
			get {
                // Passes only when each of the six class names appears at least once. An empty
                // party never passes. Extra or duplicate members do not matter, because each check
                // is an Any over the whole party.
                return GameManager.Instance.Party.Members.Any(unit => unit.Property.Class.name == "sword")
                    && GameManager.Instance.Party.Members.Any(unit => unit.Property.Class.name == "armor")
                    && GameManager.Instance.Party.Members.Any(unit => unit.Property.Class.name == "archer")
                    && GameManager.Instance.Party.Members.Any(unit => unit.Property.Class.name == "mage")
                    && GameManager.Instance.Party.Members.Any(unit => unit.Property.Class.name == "engineer")
                    && GameManager.Instance.Party.Members.Any(unit => unit.Property.Class.name == "princess")
                ;
			}
		}
	}
}
