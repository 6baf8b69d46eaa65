using UnityEngine;

namespace Forest
{
	/// <summary>
	/// メッセージの色テーブル (MessageManager.ColorTable) のレコード.
	/// </summary>
	public class MessageColor
	{
		/// <summary>
		/// 色の名前 (メッセージ属性の defaultColor に書く).
		/// </summary>
		public string symbol { get; set; }

		/// <summary>
		/// 色.
		/// </summary>
		public Color value { get; set; }
	}
}
