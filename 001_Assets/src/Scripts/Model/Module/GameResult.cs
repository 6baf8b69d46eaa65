namespace Forest
{
	/// <summary>
	/// クエストの結果. サーバーには整数で送る.
	/// </summary>
	public enum GameResult
	{
		Win = 0,
		Lose = 1,
		GiveUp = 2,
		AppRestart = 3,
	}
}
