/*
 * Passes when every non-Princess party member has rarity 1 or 2; an empty party passes.
 */
using System.Linq;

namespace Forest.VictoryConditions
{
	public class OnlyNormalUnits : VictoryCondition
	{
		public OnlyNormalUnits() {}

		public override bool IsPassed
		{
			get
			{
				return GameManager.Instance.Party.Members.All(member => member is Princess || (member.Property.rarity >= 1 && member.Property.rarity <= 2));
			}
		}
	}
}
