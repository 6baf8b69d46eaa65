/*
 * Passes when no non-Princess member has the Human bit set in its group mask.
 */
using System.Linq;

namespace Forest.VictoryConditions
{
	public class WithoutHuman : VictoryCondition
	{
		public WithoutHuman() {}

		public override bool IsPassed
		{
			get
			{
				return GameManager.Instance.Party.Members.All(member => member is Princess || (member.Generation.group & UnitGroupMask.Human) == 0);
			}
		}
	}
}
