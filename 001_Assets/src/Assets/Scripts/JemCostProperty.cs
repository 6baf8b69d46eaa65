/*
 * Pairs a symbol with the jem cost it takes.
 */
namespace Forest
{
	public class JemCostProperty
	{
		public string symbol { get; set; }
		public int jemCost { get; set; }
	}
}
