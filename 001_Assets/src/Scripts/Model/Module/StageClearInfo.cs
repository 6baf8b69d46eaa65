namespace Forest
{
	/// <summary>
	/// レベルのクリア情報 (難易度ごと).
	/// </summary>
	public class StageClearInfo
	{
		private LevelClearInfo[] levelClearInfoTable = new LevelClearInfo[3];

		public StageClearInfo(string levelName)
		{
			this.Symbol = levelName;
		}

		/// <summary>レベルのシンボル.</summary>
		public string Symbol { get; private set; }

		/// <summary>
		/// 難易度のクリア情報. 挑戦していなければ null.
		/// </summary>
		public LevelClearInfo GetLevelClearInfo(Difficulty difficulty)
		{
			return levelClearInfoTable[(int)difficulty];
		}

		public void SetLevelClearInfo(Difficulty difficulty, LevelClearInfo info)
		{
			levelClearInfoTable[(int)difficulty] = info;
		}
	}
}
