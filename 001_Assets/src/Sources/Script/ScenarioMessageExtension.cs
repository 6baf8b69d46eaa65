using Priratix;

namespace Forest
{
	/// <summary>
	/// シナリオメッセージ (Texts[0] 番号, [1] タイトル, [2] 本文, [3] ボタン) の各部を取り出す.
	/// </summary>
	public static class ScenarioMessageExtension
	{
		/// <summary>
		/// 番号 ("第1章" など).
		/// </summary>
		public static Text ScenarioNumber(this Message self)
		{
			return self.Texts[0];
		}

		/// <summary>
		/// タイトル.
		/// </summary>
		public static Text ScenarioTitle(this Message self)
		{
			return self.Texts[1];
		}
	}
}
