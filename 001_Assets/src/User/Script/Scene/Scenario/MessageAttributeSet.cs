/*
 * Holds per-message display settings for scenario text: whether to skip waiting for input,
 * alignment, default color, talker and display speed. Each property carries a DebugEntity caption
 * and an order from 100 to 150 in steps of 10.
 */
using Priratix;

namespace Forest {
public class MessageAttributeSet {

	public MessageAttributeSet() {
	}

	/// <summary>
	/// 入力待ちをするかどうか
	/// </summary>
	[DebugEntity(Caption = "ノンウェイト", Order = 100)]
	public bool nonWait { get; set; }

	/// <summary>
	/// 水平アライン
	/// </summary>
	[DebugEntity(Caption = "水平アライン", Order = 110)]
	public TextHAlign hAlign { get; set; }

	/// <summary>
	/// 垂直アライン
	/// </summary>
	[DebugEntity(Caption = "垂直アライン", Order = 120)]
	public TextVAlign vAlign { get; set; }

	/// <summary>
	/// アタッシュ毎のデフォルトカラー
	/// </summary>
	[DebugEntity(Caption = "デフォルトカラー", Order = 130)]
	public string defaultColor { get; set; }

	/// <summary>
	/// 話者
	/// </summary>
	[DebugEntity(Caption = "話者", Order = 140)]
	public string talker { get; set; }

	[DebugEntity(Caption = "表示速度", Order = 150)]
	public float speed { get; set; }
}

}
