/*
 * Pairs a level with an experience value; level 3 prints as "ExpProperty: Lv.3".
 */
namespace Forest
{
	public class ExpProperty
	{
		public int level { get; set; }
		public int exp { get; set; }
		public override string ToString()
		{
			return GetType().Name + ": Lv." + level;
		}
	}
}
