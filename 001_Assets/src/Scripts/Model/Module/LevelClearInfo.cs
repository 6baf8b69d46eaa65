namespace Forest
{
	/// <summary>
	/// レベルの難易度ごとのクリア情報.
	/// </summary>
	public class LevelClearInfo
	{
		public LevelClearInfo()
		{
		}

		public LevelClearInfo(LevelClearInfo src)
		{
			this.TryCount = src.TryCount;
			this.ClearCount = src.ClearCount;
			this.StarMask = src.StarMask;
		}

		/// <summary>挑戦回数.</summary>
		public int TryCount { get; set; }

		/// <summary>クリア回数.</summary>
		public int ClearCount { get; set; }

		/// <summary>獲得した☆ (ビット 0 から ☆1, ☆2, ☆3).</summary>
		public int StarMask { get; set; }
	}
}
