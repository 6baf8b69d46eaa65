using Priratix;

namespace Forest
{
	/// <summary>
	/// 戦勝条件を表わすクラスです。
	/// </summary>
	public abstract class VictoryCondition
	{
		/// <summary>
		/// 戦勝条件を達成しているかどうかを取得します。
		/// </summary>
		[DebugEntity(Caption = "達成", Order = 100)]
		public abstract bool IsPassed { get; }


		/// <summary>
		/// Subclasses define IsPassed. The wave and game hooks default to empty, so each subclass
		/// overrides only what it tracks.
		/// </summary>
		protected VictoryCondition() {}


		#region イベント処理

		/// <summary>
		/// ウェーブの開始時に呼び出されるイベントを処理します。
		/// </summary>
		public virtual void OnBeginWave() {}

		/// <summary>
		/// ウェーブの終了時に呼び出されるイベントを処理します。
		/// </summary>
		public virtual void OnEndWave() {}

		/// <summary>
		/// ゲーム終了時に呼び出されるイベントを処理します。
		/// </summary>
		public virtual void OnEndGame() {}

		#endregion
	}
}
