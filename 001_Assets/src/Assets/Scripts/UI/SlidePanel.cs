/*
 * Drives eight slide pieces, found by child name in Awake, and an arrow indicator placed on the
 * empty slot. Setup binds each piece to its party member and combines their actions. Update
 * positions the indicator only after that setup has finished and while no slide is pending. Swipe
 * asks the board which member moves and animates that piece.
 */
using System.Collections.Generic;
using UnityEngine;
using Priratix;

namespace Forest
{
	/// <summary>
	/// ８個の駒をもつスライドパネルの制御.
	/// </summary>
	public class SlidePanel : MonoBehaviour
	{
		IAction setupAction;
		SlidePiece[] pieces = new SlidePiece[8];

		SlideIndicator indicator;

		/// <summary>
		/// スライドインジケータのモデル.
		/// </summary>
		public SlideIndicator Indicator { get { return indicator; } }

		/// <summary>
		/// 盤面上のコマ.
		/// </summary>
		public SlidePiece[] Pieces { get { return pieces; } }

		/// <summary>
		/// 初期化.
		/// </summary>
		/// <param name="party">パーティ情報</param>
		/// <returns>終了を検知するアクション</returns>
		public IAction Setup(Party party)
		{
			var actions = new List<IAction>(pieces.Length);
			for (int i = 0; i < pieces.Length; ++i) {
				// Piece i is bound to party.Members[i], so the party must have at least eight
				// members.
				var setupAction = pieces[i].Setup(i, party.Members[i]);
				actions.Add(setupAction);
			}

			// Update does nothing until this combined action reports finished.
			setupAction = new And(actions);
			return setupAction;
		}

		void Awake()
		{
			setupAction = null;
			for (int i = 0; i < pieces.Length; ++i) {
				// オブジェクト名の末尾に0～
				var obj = transform.FindChild("SlidePiece " + i);
				pieces[i] = obj.GetComponent<SlidePiece>();
			}

			// ハイライト
			indicator = transform.FindChild("yajirushi_all").GetComponent<SlideIndicator>();
		}

		void Update()
		{
			// 初期化が終わっていなければ、後続処理を実行しない.
			if (setupAction == null || !setupAction.IsFinished) {
				return;
			}

			// スライド中は更新しない.
			if (sliding != null) {
				if (!sliding.IsFinished) {
					return;
				}

				sliding = null;
			}

			UpdateIndicator();
		}

		/// <summary>
		/// インジケータを表示・非表示する.
		/// </summary>
		void UpdateIndicator()
		{
			// ゲーム中、かつスライド処理中でない時は表示する
			indicator.gameObject.SetActive(GameManager.Instance.IsRunning && sliding == null);
			if (GameManager.Instance.IsRunning) {
				// -1～1に2次元化
				int x = GameManager.Instance.GameBoard.EmptySlotIndex % 3 - 1;
				int y = GameManager.Instance.GameBoard.EmptySlotIndex / 3 - 1;
				// 実空間での場所に変換
				var pos = GameView.LocationToWorldPosition(new Location(x, y), 0f);
				indicator.transform.localPosition = pos;
			}
		}

		IAction sliding;

		/// <summary>
		/// スライドさせる.
		/// </summary>
		/// <param name="dir">スライドさせたい方向</param>
		public void Swipe(Direction dir)
		{
			if (!GameManager.Instance.InputEnable) {
				return;
			}

			// A negative result is treated as no move, so there is no animation and no sound.
			int memberIndex = GameManager.Instance.GameBoard.SlidePlayerCharacter(dir);
			if (memberIndex < 0) {
				return;
			}

			var piece = pieces[memberIndex];
			// Stored so that Update skips refreshing the indicator until this slide finishes.
			sliding = piece.Slide();

			// SE
			SoundManager.Instance.PlaySE("plate_move2_32k");
		}
	}
}
