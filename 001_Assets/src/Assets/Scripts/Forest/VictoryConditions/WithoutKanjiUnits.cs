/*
 * Passes when no non-Princess party member has IsKanjiName set; an empty party passes.
 */
using System.Linq;

namespace Forest.VictoryConditions
{
	public class WithoutKanjiUnits : VictoryCondition
	{
		public WithoutKanjiUnits() {}

		public override bool IsPassed
		{
			get
			{
				return GameManager.Instance.Party.Members.All(member => member is Princess || !member.Property.IsKanjiName);
			}
		}
	}
}
