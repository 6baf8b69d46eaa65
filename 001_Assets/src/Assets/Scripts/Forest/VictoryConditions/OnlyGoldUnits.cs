/*
 * Passes when every non-Princess member has rarity 5 or higher; an empty party passes.
 */
using System.Linq;

namespace Forest.VictoryConditions
{
	public class OnlyGoldUnits : VictoryCondition
	{
		public OnlyGoldUnits() {}

		public override bool IsPassed
		{
			get
			{
				return GameManager.Instance.Party.Members.All(member => member is Princess || member.Property.rarity >= 5);
			}
		}
	}
}
