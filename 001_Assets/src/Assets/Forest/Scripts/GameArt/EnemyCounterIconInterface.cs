namespace Forest {
		using Priratix;
		using UnityEngine.UI;

		/// <summary>
		/// 敵の残数表示のアイコン.
		/// </summary>
		public interface EnemyCounterIconInterface : IAction {
				/// <summary>
				/// 表示を準備する.
				/// </summary>
				/// <param name="active">生きている敵を表すなら真.</param>
				/// <param name="reserved">枠を表示するなら真.</param>
				void Setup(bool active, bool reserved);

				Image image { get; }

				bool IsActive { get; }

				IAction PlayKillAnimation();
		}
}
