/*
 * Holds display settings for scenario messages: time per character, wait before showing,
 * horizontal and vertical alignment, and default color. Each is tagged with a DebugEntity caption
 * and order. Copy overwrites all five from another instance.
 */
using Priratix;


namespace Forest {
public class ScenarioMessageAttributeSet {

	public ScenarioMessageAttributeSet() {
	}

	/// <summary>
	/// 一文字あたりの表示にかかる時間
	/// </summary>
	[DebugEntity(Caption = "表示時間", Order = 100)]
	public float speed { get; set; }

	/// <summary>
	/// 表示直前に待機する時間
	/// </summary>
	[DebugEntity(Caption = "表示までの待ち時間", Order = 110)]
	public float timerWait { get; set; }

	/// <summary>
	/// 水平アライン
	/// </summary>
	[DebugEntity(Caption = "水平アライン", Order = 120)]
	public TextHAlign hAlign { get; set; }

	/// <summary>
	/// 垂直アライン
	/// </summary>
	[DebugEntity(Caption = "垂直アライン", Order = 130)]
	public TextVAlign vAlign { get; set; }

	/// <summary>
	/// アタッシュ毎のデフォルトカラー
	/// </summary>
	[DebugEntity(Caption = "デフォルトカラー", Order = 140)]
	public string defaultColor { get; set; }
	
	/// <summary>
	/// Copies each property value, so later changes to either instance's properties do not affect
	/// the other; a null source throws on the first read.
	/// </summary>
	public void Copy(ScenarioMessageAttributeSet source) {
		speed = source.speed;
		timerWait = source.timerWait;
		hAlign = source.hAlign;
		vAlign = source.vAlign;
		defaultColor = source.defaultColor;
	}
}

}
