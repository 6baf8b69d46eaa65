/*
 * Passes while the party holds no more than count members of the given class, recounted on every
 * read. For example, count 2 fails with three such members.
 */
using System.Linq;

namespace Forest.VictoryConditions
{
	public class PartyMemberLimit : VictoryCondition
	{
		private ClassProperty   @class;
		private int             count;


		public PartyMemberLimit(ClassProperty @class, int count)
		{
			this.@class = @class;
			this.count = count;
		}


		public override bool IsPassed
		{
			get
			{
				var candidates = GameManager.Instance.Party.Members.Where(member => member.Property.Class == @class);
				return candidates.Count() <= this.count;
			}
		}
	}
}
