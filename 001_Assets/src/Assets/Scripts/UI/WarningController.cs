/*
 * For each of four directions, builds three lane warnings and one boss warning as hidden animated
 * children. It then subscribes to every enemy's activation and plays the warning for the reverse
 * of that enemy's direction. Initialize must run before SetupWave, which throws otherwise. Update
 * hides each warning once its animator reaches the Finished state. A counter keeps a single alert
 * sound playing while any boss warning is showing.
 */
using UnityEngine;
using Priratix;

namespace Forest
{
	/// <summary>
	/// 敵の出現予告の制御.
	/// </summary>
	/// <remarks>
	/// 警告表示は合計4方向。
	/// 各方向に通常警告を３個、ボス警告を１個ずつ配置している。
	/// </remarks>
	public class WarningController : MonoBehaviour
	{
		GameScene ownerScene;
		Animator[,] animators;
		int seCounter;
		IAudioSourceHandle seHandle;

		/// <summary>
		/// 初期化.
		/// </summary>
		/// <param name="ownerScene">シーン</param>
		/// <param name="warningPrefab">通常警告プレハブ</param>
		/// <param name="bossWarningPrefab">ボス警告プレハブ</param>
		public void Initialize(GameScene ownerScene, GameObject warningPrefab, GameObject bossWarningPrefab)
		{
			// 子オブジェクトの生成

			//   * 方向に対応するプレートオブジェクトの名称.
			var names = new [] {
				"WarningPlateL",
				"WarningPlateU",
				"WarningPlateR",
				"WarningPlateD",
			};

			this.ownerScene = ownerScene;
			// The row is the direction cast to int; columns 0–2 are lanes and column 3 is the boss
			// warning.
			animators = new Animator[4, 4];
			for (int i = 0; i < 4; ++i) {
				var dir = (Direction)i;

				for (int j = 0; j < 3; ++j) {
					var gameObj = ownerScene.InstantiateGameObject(warningPrefab, gameObject, names[i] + j);
					gameObj.SetActive(false);

					// 各警告は、Y軸回転で配置
					gameObj.transform.localRotation = Quaternion.Euler(0, -90f + i * 90f, 0);

					// i(方向)が0,2の時(X座標0基準で、Z軸方向に並べて警告を配置)
					// i(方向)が1,3の時(Z座標0基準で、X軸方向に並べて警告を配置)
					if (dir == Direction.Left || dir == Direction.Right) {
						// Lanes sit 16 units apart; for left and right, j=0 lands at z=16 and j=2
						// at z=-16.
						gameObj.transform.localPosition = new Vector3(0, 0, (j - 1) * -16f);
					}
					else {
						gameObj.transform.localPosition = new Vector3((j - 1) * 16f, 0, 0);
					}

					// 指定位置にアニメータを格納
					var anim = gameObj.GetComponent<Animator>();
					animators[i, j] = anim;
				}

				// ボス警告
				var bossObj = ownerScene.InstantiateGameObject(bossWarningPrefab, gameObject, names[i] + "_Boss");
				bossObj.SetActive(false);

				// Y軸回転
				bossObj.transform.localRotation = Quaternion.Euler(0, -90f + i * 90f, 0);

				// アニメータを取得して格納
				var bossAnim = bossObj.GetComponent<Animator>();
				animators[i, 3] = bossAnim;
			}
		}

		/// <summary>
		/// 登場する敵の配置情報を元に、警告を表示する予約を行う.
		/// </summary>
		public void SetupWave()
		{
			if (ownerScene == null) {
				throw new System.InvalidOperationException("未初期化です.");
			}

			// 予約を行う
			foreach (var enemy in GameManager.Instance.Enemies) {
				// Warnings appear only later, when each enemy raises Activated.
				enemy.Activated += OnActivated;
			}
		}

		void Update()
		{
			// 再生終了チェック
			for (int i = 0; i < 4; ++i) {
				for (int j = 0; j < 4; ++j) {
					var anim = animators[i, j];

					// 表示されていない
					if (!anim.gameObject.activeSelf) {
						continue;
					}

					if (anim.GetCurrentAnimatorStateInfo(0).IsName("Base Layer.Finished")) {
						// 再生終了している場合、非表示にする
						anim.gameObject.SetActive(false);

						// ボス戦警告SEの再生状況を取り消す
						if (j == 3) {
							// Each finished boss warning releases one count from the alert sound
							// counter.
							StopWarningSE();
						}
					}
				}
			}
		}

		/// <summary>
		/// 敵の活性化時のコールバックメソッド.
		/// </summary>
		/// <param name="enemy">敵</param>
		void OnActivated(Enemy enemy)
		{
			// ゲームオーバー以後は何もしない
			if (!GameManager.Instance.IsRunning) {
				return;
			}

			var dir = DirectionHelper.Reverse(enemy.Direction);
			if (enemy.Property.size == 0) {
				if (enemy.Property.boss) {
					var anim = animators[(int)dir, 3];
					var shown = anim.gameObject.activeSelf;

					// 警告表示&アニメ再生開始
					anim.gameObject.SetActive(true);
					anim.SetTrigger("Play");

					// 警告SE開始 (表示中の警告は一度で終わるので数えない)
					if (!shown) PlayWarningSE();
				}
				else {
					// 敵の座標から表示する警告プレートを決める
					// * Y(またはX)が-1なら、警告プレートのインデックス0を表示
					// * Y(またはX)が0なら、警告プレートのインデックス1を表示
					// * Y(またはX)が1なら、警告プレートのインデックス2を表示
					int index = (dir == Direction.Left || dir == Direction.Right) ?  enemy.Location.Y : enemy.Location.X;
					var anim = animators[(int)dir, index + 1];

					// 警告表示&アニメ再生開始
					anim.gameObject.SetActive(true);
					anim.SetTrigger("Play");
				}
			} else {
				// 敵「大」のとき、Bossの表示を出す
				var anim = animators[(int)dir, 3];
				var shown = anim.gameObject.activeSelf;

				// 警告表示&アニメ再生開始
				anim.gameObject.SetActive(true);
				anim.SetTrigger("Play");

				// 警告SE開始 (表示中の警告は一度で終わるので数えない)
				if (!shown) PlayWarningSE();
			}
		}

		// 警告音の開始
		void PlayWarningSE()
		{
			// The first request starts the alert and later ones only add to the count, so two boss
			// warnings need two stops before the sound ends.
			if (seCounter <= 0) {
				seHandle = SoundManager.Instance.PlaySE("BossAlert");
				seCounter = 1;
			} else {
				// 重ねて鳴らすとうるさいので、回数だけ数える
				++seCounter;
			}
		}

		// 警告音の停止
		void StopWarningSE()
		{
			// The count is held at zero, and the handle is stopped only when the count reaches
			// zero.
			--seCounter;
			if (seCounter <= 0) {
				seCounter = 0;

				// 停止する
				seHandle.Stop();
				seHandle = null;
			}
		}
	}
}
