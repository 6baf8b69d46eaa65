/*
 * Passes when every non-Princess party member has rarity 3 or 4; an empty party also passes.
 */
using System.Linq;

namespace Forest.VictoryConditions
{
	public class OnlySilverUnits : VictoryCondition
	{
		public OnlySilverUnits() {}

		public override bool IsPassed
		{
			get
			{
				return GameManager.Instance.Party.Members.All(member => member is Princess || (member.Property.rarity >= 3 && member.Property.rarity <= 4));
			}
		}
	}
}
