using System.Linq;

namespace Forest
{
	/// <summary>
	/// パーティの編成 (メンバーのユニットシンボル).
	/// </summary>
	public class PartyInfo
	{
		/// <summary>
		/// メンバーの数 (Party.NumberOfMembers).
		/// </summary>
		public const int NumberOfMembers = 8;

		public PartyInfo()
		{
			this.Members = Enumerable.Repeat(string.Empty, NumberOfMembers).ToArray();
		}

		/// <summary>
		/// メンバーのユニットシンボル.
		/// </summary>
		public string[] Members { get; set; }

		/// <summary>
		/// 所持ユニットから既定の編成にする (姫を先頭に, 所持順).
		/// </summary>
		public void Reset()
		{
			var units = UserDataManager.Instance.Units.Values
				.OrderBy(u => u.Property.Class != null && u.Property.Class.symbol == "princess" ? 0 : 1)
				.Select(u => u.Symbol)
				.Take(NumberOfMembers)
				.ToList();
			while (units.Count < NumberOfMembers)
			{
				units.Add(string.Empty);
			}
			this.Members = units.ToArray();
		}
	}
}
