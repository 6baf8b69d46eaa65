/*
 * Gacha entry data: symbol, count, jem cost and integer weights.
 */
using System.Collections.Generic;

namespace Forest
{
	public class GachaProperty
	{
		public string symbol { get; set; }
		public int count { get; set; }
		public int jemCost { get; set; }
		public List<int> weights { get; set; }
	}
}
