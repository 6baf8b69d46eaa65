using System.Linq;

namespace Forest.VictoryConditions
{
	/// <summary>
	/// Victory condition: killing a certain count of enemies in whole.
	/// </summary>
	public class DefeatAny: VictoryCondition
	{
		private ClassProperty @class;
		private int count;

		/// <summary>
		/// Initializes a new instance of the <see cref="Forest.VictoryConditions.DefeatAny"/> class.
		/// </summary>
		/// <param name="@class">Ally unit class.</param>
		/// <param name="count">Count.</param>
		public DefeatAny(ClassProperty @class, int count)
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
                // Kills by all members of this class add up. With no such member the sum is 0,
                // which passes only if count is 0 or less.
                var pcs = GameManager.Instance.Party.Members.Where(unit => unit.Property.Class == @class);
				return pcs.Sum(unit => unit.DefeatCount) >= this.count;
			}
		}
	}
}
