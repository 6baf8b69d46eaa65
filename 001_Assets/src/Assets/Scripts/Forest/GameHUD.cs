/*
 * Runs the in-game HUD. Awake wires the pause, speed and bomb buttons and touch swipes, and each
 * frame Update enables or disables input and counts the living enemies. Setup must run before
 * WaveSetup, because the wave step reuses the loaded UnitHUD prefab and the member HUD parent that
 * Setup creates. WaveSetup in turn records the owner scene and loads the pause menu that OnPause
 * needs.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Forest {
 public class GameHUD : MonoBehaviour {

	private enum GameSpeed {
		Default = 0,
		x2 = 1
	}

	/// <summary>
	/// Remembered speed choice, so ApplyGameSpeed can restore 1x or 2x after a pause has set the
	/// time scale to zero.
	/// </summary>
	private GameSpeed gameSpeed;
	private Button bombButton;
	private Button pauseButton;
	private Toggle speedButton;
	private NumericView enemies;

	private SpriteReference sprites;

	private Priratix.IAction<GameObject> pauseMenuLoad = null;
	private PauseMenu pauseMenu;

	// 残っている敵の数
	// 入力の停止などに使う
	private int activeEnemies;

	// Hierarchy表示やレイアウトの都合上
	// 子にRectTransformを持っていないと具合が悪いので
	// 親はRectTransformをもたないGameObjectを使用
	private GameObject enemyHUDs;
    	private GameObject memberHUDs;

	private List<UnitHUD> unitHUDs;

	private Priratix.IAction<GameObject> load = null;

	public void Update() {
		var app = Priratix.Application.Instance.ApplicationInterface as ForestApplication;
		// While the application's exit process runs, the HUD forces the pause menu open. The
		// interactable check stops this from repeating once OnPause has disabled the button.
		if (app.AppExitProcessIsRunning && !this.IsPaused && this.pauseButton.interactable) {
			this.OnPause();
		}

		// ゲーム再開
		if (this.pauseMenu != null && this.pauseMenu.IsFinished) {
			// OnPause left the time scale at zero, so the remembered speed is restored before the
			// menu is destroyed.
			this.ApplyGameSpeed();

			if (pauseMenu.Result == PauseMenu.MenuResult.Escape) {
				GameManager.Instance.GiveUp();
			}

			Destroy(this.pauseMenu.gameObject);
			this.pauseMenu = null;
		}

		// 入力可能かどうか
		bool isPause = this.pauseMenu != null && !this.pauseMenu.IsFinished;
		bool isNotRunning = !GameManager.Instance.IsRunning;
		bool isExtraing = GameView.Instance.ExtraAttackIsRunning;
		bool inputEnable = GameManager.Instance.InputEnable;
		// Input is enabled only when no pause menu is open, the game is running and no extra
		// attack is playing; in that case GameManager's InputEnable decides.
		bool enable = isPause || isNotRunning || isExtraing ? false : inputEnable;
		this.speedButton.interactable = enable;
		this.pauseButton.interactable = enable;
		this.bombButton.interactable = enable;

		if (GameManager.Instance.Enemies != null) {
			// Only enemies with positive Hp are counted. The enemies NumericView reads this value
			// through the closure set in Awake.
			this.activeEnemies = GameManager.Instance.Enemies.Count(e => 0 < e.Hp);
		}
	}

	public void ApplyGameSpeed() {
		Time.timeScale = this.gameSpeed == GameSpeed.Default ? 1F : 2F;
	}

	public Priratix.IAction Setup(Priratix.Scene ownerScene) {
		return new Priratix.CoroutineProcessor(this.GameSetupProcess(ownerScene), null, true);
	}

	public Priratix.IAction WaveSetup(int currentLevel,int currentWaveNumber) {
		return new Priratix.CoroutineProcessor(this.WaveSetupProcess(currentLevel,currentWaveNumber), null, true);
	}

	// Start時に行っていた処理
	private IEnumerable<Priratix.IAction> GameSetupProcess(Priratix.Scene ownerScene) {
		// 親のGameObjectを作成
		enemyHUDs = ownerScene.CreateGameObject(GlobalView.Instance.UIRoot,"enemyHUDs");
		memberHUDs = ownerScene.CreateGameObject(GlobalView.Instance.UIRoot,"memberHUDs");

		// 自分のHUDを作成
		load = ownerScene.LoadAsset<GameObject>("ui/game","UnitHUD");
		yield return load;

		// One member HUD is made per party slot; WaveSetupProcess later binds them to party
		// members in child order.
		for (int i = 0; i < Party.NumberOfMembers; ++i) {
			ownerScene.InstantiateGameObject(load.Result, memberHUDs, "memberHUD");
		}
	}

	private IEnumerable<Priratix.IAction> WaveSetupProcess(int currentLevel, int currentWave) {
		this.ownerScene = Priratix.Scene.Current;
		
		if (this.pauseMenuLoad == null) {
			// PauseMenuのロード
			this.pauseMenuLoad = ownerScene.LoadAsset<GameObject>("ui/game", "menu_game_pause");
			yield return this.pauseMenuLoad;
		}

		/*
		 * 画面上にある数字ファイルを生成する用の画像
		 * 上にあるゲームオブジェクトに紐付けている
		 * スプライトを取得
		 */
		if (this.sprites == null) {
			var spriteLoad = ownerScene.LoadAsset<GameObject>("ui/game", "NumberSprites");
			yield return spriteLoad;

			this.sprites = spriteLoad.Result.GetComponent<SpriteReference>();
		}

		/*
		 * 現在のWave番号を取得し
		 * wave数をwaveオブジェクトに渡す
		 */
		var waveObj = this.transform.FindChild("txt_wave_number");
		Image waveNumberImage = waveObj.GetComponent<Image>();
		// The wave number is used directly as the sprite index, so wave 0 shows sprites[0].
		waveNumberImage.sprite = this.sprites.sprites[currentWave];

		/*
		 * 生成した敵と味方のHUDをUnitHUD型のリストに登録
		 * 味方→敵の順
		 */
		this.unitHUDs = new List<UnitHUD>();
		var count = 0;

		// Member HUDs are matched to Party.Members by position; count runs from 0 upward over the
		// HUDs that GameSetupProcess created, one per slot.
		var HUDs = memberHUDs.GetComponentsInChildren<UnitHUD>();

		foreach (var unitHUD in HUDs) {
			unitHUD.target = GameManager.Instance.Party.Members[count++];
			this.unitHUDs.Add(unitHUD);
		}

		foreach (var enemy in GameManager.Instance.Enemies) {
			var go = ownerScene.InstantiateGameObject(load.Result, enemyHUDs, "enemyHUD");
			var enemy_hud = go.GetComponent<UnitHUD>();
			enemy_hud.target = enemy;
			this.unitHUDs.Add(enemy_hud);
		}


		var counter = this.gameObject.GetComponent<EnemyCounterViewer>();
		counter.Setup();

	}


	private void Awake() {
		Transform child = null;

		child = this.transform.FindChild("touchInput");
		TouchInput touchInput = child.GetComponent<TouchInput>();
		touchInput.Swiped += this.OnSwiped;
		touchInput.Fricked += this.OnSwiped;

		// ポーズボタン
		child = this.transform.FindChild("button_pause");
		this.pauseButton = child.GetComponent<Button>();
		this.pauseButton.onClick.AddListener(OnPause);

		// ゲームスピード変更ボタン
		child = this.transform.FindChild("button_play");
		this.speedButton = child.GetComponent<Toggle>();
		this.speedButton.onValueChanged.AddListener(OnGameSpeedChanged);

		// 奥義ボタン
		child = this.transform.FindChild("bomb/button_bomb");
		this.bombButton = child.GetComponent<Button>();
		this.bombButton.onClick.AddListener(OnBomb);

		child = this.transform.FindChild("bomb/bomb_count");
		var text = child.GetComponent<NumericView>();
		// The view is given a function instead of a number, so it reads the current BombCount from
		// GameManager.
		text.SetValue(() => {
			return GameManager.Instance.BombCount;
		});

		// 敵の数の残数表示
		child = this.transform.FindChild("enemies");
		this.enemies = child.GetComponent<NumericView>();
		this.enemies.SetValue(() =>{
			return activeEnemies;
		});
	}

	// ポーズメニューを表示する
	// ポーズ中(菜単表示中)はなにもしない
	private void OnPause() {
		// Ignored while a menu is open, while input is disabled, or when the game is not running.
		if (this.IsPaused || !this.pauseButton.interactable || !GameManager.Instance.IsRunning) {
			return;
		}

		Priratix.SoundManager.Instance.PlaySE("enter");

		// A zero time scale freezes the game. The buttons are disabled at once rather than waiting
		// for the next Update.
		Time.timeScale = 0F;
		speedButton.interactable = false;
		pauseButton.interactable = false;
		bombButton.interactable = false;
		var pauseMenu = this.ownerScene.InstantiateGameObject(this.pauseMenuLoad.Result, GlobalView.Instance.UIRoot, "pauseMenu");
		pauseMenu.transform.SetAsLastSibling();
		this.pauseMenu = pauseMenu.GetComponent<PauseMenu>();
	}

	void OnApplicationPause(bool pauseState) {
		if (pauseState == true) {
			return;
		}
		this.OnPause();
	}

	private void OnBomb() {
		if (this.IsPaused) {
			return;
		}

		// 奥義未所持
		if (GameManager.Instance.BombCount <= 0) {
			return;
		}
		// 奥義発動
		if (GameManager.Instance.ExtraAttack()) {
		}
	}

	private void OnGameSpeedChanged(bool enabled) {
		Priratix.SoundManager.Instance.PlaySE("enter");
		if (enabled) {
			// The choice is stored as well as applied, so ApplyGameSpeed can bring it back after a
			// pause.
			this.gameSpeed = GameSpeed.x2;
			Time.timeScale = 2;
		}
		else {
			this.gameSpeed = GameSpeed.Default;
			Time.timeScale = 1F;
		}
	}

	private Priratix.Scene ownerScene {
		get;
		set;
	}

	private bool IsPaused {
		get{
			return this.pauseMenu != null && !this.pauseMenu.IsFinished;
		}
	}

	private void OnSwiped(TouchInput sender, Vector2 delta) {
		var diff = delta;

		// While confused, the swipe is negated, so every direction is reversed.
		if (GameManager.Instance.IsConfusion) {
			// 反転する
			diff = -diff;
		}

		diff = this.AdjustSwipeAngle(diff);

		// The larger axis of the ground-plane vector wins, and on a tie the vertical branch runs.
		// For example, (3, -5) gives Down and (-6, 2) gives Left.
		if (Math.Abs(diff.x) > Math.Abs(diff.y)) {
			if (diff.x < 0) {
				Swipe(Priratix.Direction.Left);
			}
			else {
				Swipe(Priratix.Direction.Right);
			}
		}
		else {
			if (diff.y < 0) {
				Swipe(Priratix.Direction.Down);
			}
			else {
				Swipe(Priratix.Direction.Up);
			}
		}
	}

	/// <summary>
	/// Turns a screen swipe into ground movement. The world origin is projected to the screen and
	/// the swipe is added in pixels. A camera ray through that point is then cut at height 0, and
	/// the hit point's x and z are returned. Because the start is the world origin, these are the
	/// swipe's offset on the ground, free of camera tilt and perspective.
	/// </summary>
	private Vector2 AdjustSwipeAngle(Vector2 diff){
		Camera camera = GlobalView.Instance.MainCamera;
		// 原点を画面上の座標に変換
		var pos = camera.WorldToScreenPoint(Vector3.zero);
		// 差分を加算
		var next = pos + new Vector3(diff.x, diff.y, 0);
		// レイを生成
		var ray = camera.ScreenPointToRay(next);

		// 高さ0の平面との交点
		float rate = Mathf.Abs(ray.origin.y / ray.direction.y);
		var point = ray.GetPoint(rate);

		return new Vector2(point.x, point.z);
	}

	private void Swipe(Priratix.Direction dir) {
		GameView.Instance.SlidePanel.Swipe(dir);
	}
 }
}
