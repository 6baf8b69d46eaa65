using System;
using System.Linq;

namespace Forest.VictoryConditions
{
	/// <summary>
	/// Victory condition: contains a certain count of a certain class in player's party.
	/// </summary>
	public class ContainsPartyMember: VictoryCondition
	{
		private ClassProperty @class;
		private int count;

		/// <summary>
		/// Initializes a new instance of the <see cref="Forest.VictoryConditions.ContainsPartyMember"/> class.
		/// </summary>
		public ContainsPartyMember(ClassProperty @class, int count)
		{
			this.@class = @class;
			this.count = count;
		}

		/// <summary>
		/// Get value, whether condition is passed.
		/// </summary>
		/// <value>true if passed.</value>
		public override bool IsPassed {
			get {
				// Counts members whose class equals this one. A count of zero or less always
				// passes, even with an empty party.
				return GameManager.Instance.Party.Members.Count(member => member.Property.Class == this.@class) >= this.count;
			}
		}
	}
}
