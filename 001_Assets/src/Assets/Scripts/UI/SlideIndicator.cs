/*
 * Shows up to four arrow children on the board's empty slot, one for each direction the board can
 * slide from there. Update recomputes only when the game manager's situation counter changes, and
 * Refresh and OnEnable force a recompute by clearing the cached counter.
 */
using UnityEngine;
using Priratix;

namespace Forest
{
	/// <summary>
	/// 盤面の空きマスに表示されて、盤面を動かせる方向を指し示す.
	/// </summary>
	/// <remarks>
	/// 子オブジェクトに上下左右の矢印をもつ.
	/// </remarks>
	public class SlideIndicator : MonoBehaviour
	{
		// 矢印4種の子オブジェクト
		[SerializeField]
		GameObject left;	// ←
		[SerializeField]
		GameObject up;		// ↑
		[SerializeField]
		GameObject right;	// →
		[SerializeField]
		GameObject down;	// ↓

		// 左上右下順
		GameObject[] arrows;

		// 前回値が同じなら再計算しない
		int situation = -1;

		// 盤面の位置=>動かせる方向(ビットは左,上,右,下の順)
		readonly int[] dirMaskTable = new [] {
			12, 13, 9,
			14, 15, 11,
			6, 7, 3
		};

		void Start()
		{
			arrows = new GameObject[] { left, up, right, down };
		}

		void Update()
		{
			// ゲーム中のみ
			if (!GameManager.Instance.IsRunning) { return; }

			// 盤面のスライド状況
			int num = GameManager.Instance.SituationLastUpdatedTiming;

			// 前回と盤面のスライド状況が同じ時は何もしない
			if (situation == num) { return; }

			// 空きマスの位置と移動可能方向を計算
			int emptySlot = GameManager.Instance.GameBoard.EmptySlotIndex;
			var emptyLoc = GameBoard.ConvertToFieldLocation(emptySlot);
			// Indexed by slot 0–8, with bit i matching arrows[i]; for example, slot 0 gives 12,
			// which is bits 2 and 3, so only the right and down arrows show.
			int dirMask = dirMaskTable[emptySlot];

			// 空きマスにユニットが居るときは何も表示しない
			if (!Utility.IsEmpty(GameManager.Instance.GetUnitsByLocation(emptyLoc))) {
				dirMask = 0;
			}

			// 矢印の表示を切り替える
			for (int i = 0; i < 4; ++i) {
				bool enable = ((dirMask & (1 << i)) != 0);
				arrows[i].SetActive(enable);
			}

			// Cached only after the arrows are set, so later frames skip this work until the
			// counter changes again.
			situation = num;
		}

		/// <summary>
		/// 再度有効になられたら、再計算して反映させる.
		/// </summary>
		void OnEnable()
		{
			// 初回はStartが先なので、Startで初期化されていない時は何もしない.
			if (arrows == null) { return; }

			Refresh();
		}

		/// <summary>
		/// 計算メソッド
		/// </summary>
		public void Refresh()
		{
			// 初期化されていなかったら何もしない
			if (arrows == null) { return; }

			// 前回値を無効化
			situation = -1;

			// 更新
			Update();
		}
	}
}
