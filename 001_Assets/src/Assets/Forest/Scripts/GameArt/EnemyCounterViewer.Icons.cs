namespace Forest {
		using System.Collections.Generic;

		public partial class EnemyCounterViewer {
				/// <summary>
				/// 先頭から active 個を生きている敵として, reserved 個までを枠として表示し, 残りを隠す.
				/// </summary>
				private void SetupIcons<T>(List<T> icons, int active, int reserved) where T : EnemyCounterIconInterface {
						for (int i = 0; i < icons.Count; ++i) {
								icons[i].Setup(i < active, i < reserved);
						}
				}
		}
}
