/*
 * Runs one wave of a level as a sequence of IAction steps yielded from Main. Before play it
 * unloads unused assets and saves the main camera's and UnitModel's settings. It then lays out
 * enemies, sets up the view and victory conditions, and runs the wave's scenario event. Next it
 * enables input and plays the wave-start effect. GameManager.Start then runs the actual play.
 * Afterwards Main chooses an ending effect from the play result (wave clear, final clear, lose or
 * give up), restores the saved settings and stores the result. The effect helpers share
 * GlobalView's main camera, and several of them change Time.timeScale and toggle its MotionBlur
 * component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Priratix;
using UnityEngine;
using UnityEngine.UI;

namespace Forest {
public class WaveScene : SceneBase {

	public WaveScene() {
	}

	public GameScene GameScene {
		// Cast of Parent; this scene must be run as a child of a GameScene.
		get { return (GameScene)Parent; }
	}

	public override string Name {
		get { return "Wave"; }
	}

	private GameResult result;
	public GameResult Result {
		get { return result; }
	}

    /// <summary>
    /// Stays null unless GameManager reports a captured enemy at the end of play.
    /// </summary>
    string capturedEnemy;
    public string CapturedEnemySymbol {
        get { return capturedEnemy; }
    }

	protected override IEnumerable<IAction> Main() {
        // 先にリソースのアンロードを済ませておく
		var unloading = Resources.UnloadUnusedAssets();
		// Waits for the unload operation to finish before any wave setup begins.
		yield return new Until(() => unloading.isDone);

        var mainCamera = GlobalView.Instance.MainCamera;
        // These values are restored after the ending effect and the throbber, because the effects
        // below move the camera and change its size and mode.
        var camPosBackup = mainCamera.transform.localPosition; // カメラワーク用
        var camRotBackup = mainCamera.transform.localRotation;
		var camSizeBackup = mainCamera.orthographicSize;
        var camModeBackup = mainCamera.orthographic;
        var camFovBackup  = mainCamera.fieldOfView;
		var modelTiltBackup = UnitModel.Tilt;
        var modelZOfsBackup = UnitModel.ZPositionOffset;

        // ウェーブのセットアップ
        var enemies = EnemyLayouter.Layout(this);
        GameManager.Instance.SetupWave(enemies);

		// 画面のセットアップ
        yield return GameView.Instance.SetupWave(this);

		// 勝利条件の設定
		VictoryConditionManager.Instance.OnBeginWave();
        
		// 暗幕（ウェーブ開始時）
		yield return Throbber.Instance.Close();

        // イベント実行
		string eventName = GameScene.CurrentLevel.Records[GameScene.CurrentWaveNumber].@event;
		// A record with a null or empty event runs ScenarioEvent.DefaultEvent_Coroutine instead.
		if (!String.IsNullOrEmpty(eventName)) {

			yield return ExecuteEvent(eventName);
		} else {
			yield return ExecuteEvent("DefaultEvent_Coroutine");
		}

        // 0.5秒ほど静止してから握りつぶし可能
		yield return new Timer(0.5f);
		// Input is enabled only after the event and a 0.5 second pause, and before the wave-start
		// effect plays.
		GameManager.Instance.InputEnable = true;
        yield return new CoroutineProcessor(StageEffect_WaveStart(GameScene.CurrentWaveNumber, GameScene.CurrentLevel.Records.Count));

		// プレイ開始
		var playing = GameManager.Instance.Start();
		// Blocks until play ends; playing.Result is read after this.
		yield return playing;

        // A null symbol keeps whatever capturedEnemy already holds.
        if (GameManager.Instance.CapturedEnemySymbol != null)
        {
            capturedEnemy = GameManager.Instance.CapturedEnemySymbol;
        }

        // ステージエフェクトが現在のゲーム画面上にくることがあるので、カメラを既定位置に必ず戻す
        GameView.Instance.CameraController.Cancel();
	    // Cancel sends the camera back to its default position, and yielding the controller waits
	    // until it has finished.
	    yield return GameView.Instance.CameraController;

		VictoryConditionManager.Instance.OnEndWave();

		if (playing.Result == GameResult.Win) {
			var currentWave = GameScene.CurrentWaveNumber;
			var numOfWaves = GameScene.NumberOfWaves;
			// With waves numbered from 1, wave 2 of 3 gives 2 < 3 and plays the wave-clear effect,
			// while wave 3 of 3 plays the final clear.
			if (currentWave < numOfWaves) {
				// 一般ウェーブクリアエフェクト生成コルーチン
				yield return new CoroutineProcessor(StageEffect_WaveClear(currentWave, numOfWaves));
			} else  {
				// 終面クリアエフェクト
				yield return new CoroutineProcessor(StageEffect_LevelClear(camPosBackup, camRotBackup, camSizeBackup));
			}
			
		} else if (playing.Result == GameResult.Lose) {
			yield return new CoroutineProcessor(StageEffect_Lose());
		} else {
			yield return new CoroutineProcessor(StageEffect_GiveUp());
		}

		yield return Throbber.Instance.Open(1f);

		// 戻し   
		mainCamera.transform.localPosition = camPosBackup;
		mainCamera.transform.localRotation = camRotBackup;
		mainCamera.orthographicSize = camSizeBackup;
		mainCamera.orthographic = camModeBackup;
		mainCamera.fieldOfView  = camFovBackup;
		UnitModel.Tilt = modelTiltBackup;
		UnitModel.ZPositionOffset = modelZOfsBackup;

        // Result stays at its default until Main has run to this point.
        result = playing.Result;
	}

    /// <summary>
    /// Shows the wave_start UI with the wave number at timeScale 1 whatever the game speed is, and
    /// waits for its animation to end. Then it puts back the previous timeScale and has the HUD
    /// reapply the game speed. Only the first wave also runs the camera intro.
    /// </summary>
    private IEnumerable<IAction> StageEffect_WaveStart(int currentWave, int numOfWaves) {

		// ウェーブ開始エフェクト生成
		var load = LoadAsset<GameObject>("ui/game", "wave_start");
		yield return load;

		var obj = InstantiateGameObject(load.Result, GlobalView.Instance.UIRoot, "waveText");
		// Moves the object last among its siblings so it draws above the other UI under the root.
		obj.transform.SetAsLastSibling();
		var numView = obj.GetComponentInChildren<NumericView>();
		// Update is called right away so the number is shown before the animation starts.
		numView.SetValue(() => currentWave);
		numView.Update();

         var animator = obj.GetComponent<Animator>();

		// Saved so the effect plays at normal speed and the earlier scale can be put back at the
		// end.
		var timeScale = Time.timeScale;
        Time.timeScale = 1f;
		// Only wave 1 moves the camera to position (85, 110, -85), rotation (40, 315, 0) and
		// orthographic size 86 over 0.7 seconds.
		if (currentWave == 1) {
			yield return new Timer(0.3f);
			yield return new CoroutineProcessor(CameraAction_GameStart(new Vector3(85f, 110f, -85f), Quaternion.Euler(40f, 315f, 0f), 86f, 0.7f));
		}
        // SE再生
		SoundManager.Instance.PlaySE("WaveStart");
        // アニメーション再生
        animator.Play("wave_start");

        // アニメーションが終わるまで待つ
        var startAnimation = new Until(() => {
            // The state hash is checked as well as normalizedTime above 1, so a state still
            // playing from before Play took effect cannot end the wait early.
            var a = animator.GetCurrentAnimatorStateInfo(0);
            return ((a.fullPathHash == Animator.StringToHash("Base Layer.wave_start"))
            && (1f < animator.GetCurrentAnimatorStateInfo(0).normalizedTime));
        });
        yield return startAnimation;
		Time.timeScale = timeScale;
        UnityEngine.Object.Destroy(obj);

		GameView.Instance.GameHUD.ApplyGameSpeed();
	}

    /// <summary>
    /// Waits at least 1.2 seconds for the wave_clear prefab, shows it until its animation passes
    /// one full play, pauses, then disables input and fades to black so the next wave's setup
    /// starts behind a dark screen.
    /// </summary>
    private IEnumerable<IAction> StageEffect_WaveClear(int currentWave, int numOfWaves) {

		var load = LoadAsset<GameObject>("ui/game", "wave_clear");

        // ウェーブクリア表示
        yield return new And (
            new Timer(1.2f),
            load
        );

		var obj = InstantiateGameObject(load.Result, GlobalView.Instance.UIRoot, "waveText");
		obj.transform.SetAsLastSibling();
        var animator = obj.GetComponent<Animator>();

		var timeScale = Time.timeScale;
        Time.timeScale = 1f;
        // アニメーションが終わるまで待つ
        yield return new Until(() => 1f < animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
		Time.timeScale = timeScale;

        Time.timeScale = 1f;

        // 0.5秒ほど静止
        yield return new Timer(0.5f);

        // ゲーム入力不可にし、暗幕
        GameManager.Instance.InputEnable = false;
		// Input is off and the screen is black when this returns to Main.
		yield return Fade.Out(Color.black, 0.2f);
    }

	/// <summary>
	/// Final clear sequence: a slow-motion effect toward the last enemy, then the BGM fade and the
	/// win UI with party victory motions. It ends with a black fade, and the camera is put back to
	/// where it was before ClearFinishEffect.
	/// </summary>
	private IEnumerable<IAction> StageEffect_LevelClear(Vector3 camPos, Quaternion camRot, float camSize) {
		GameManager.Instance.InputEnable = false;

        //終面クリアエフェクト
        var lastEnemy = GameManager.Instance.LastEnemy;
		// With no last enemy the effect looks at the point (0, 8, 0).
		var targetPos = lastEnemy != null ? lastEnemy.View.GetCenterPosition() : new Vector3(0f, 8f, 0f);

		var camera = GlobalView.Instance.MainCamera;
		// Taken before ClearFinishEffect, which moves the camera and sets its orthographic size to
		// 58.
		var prePos = camera.transform.position;
        var preRot = camera.transform.rotation;
        var preSize = camera.orthographicSize;

		yield return new CoroutineProcessor(ClearFinishEffect(targetPos));

        // BGM停止
        var fade = SoundManager.Instance.StopBGM(1f);
        yield return new And(
            fade,
            new Timer(1f)
        );

		// UI読み込み
		var uiPrefabLoading = LoadAsset<GameObject>("ui/game", "ui_win");
		yield return uiPrefabLoading;
		var uiPrefab = uiPrefabLoading.Result;

        // 勝利演出
        var se = SoundManager.Instance.PlaySE("win");

		var party = GameManager.Instance.Party;

		// Checks party slots 0 to 7, skipping empty or inactive members.
		for (var i = 0; i < 8; ++i) {
			var member = party.Members[i];
			if (member == null || !member.IsActive) {
				continue;
			}

			var view = member.View;

            // 各キャラは待機モーションに
			PlayVictoryMotion(view);
		}

		// ここでリザルト画面を出す。ひとまずこうか。
		var winObjedt = InstantiateGameObject(uiPrefab, GlobalView.Instance.UIRoot, "ui_win");
		// The win UI is shown for 4 seconds before the fade starts.
		yield return new Timer(4f);

        // 画面を徐々に暗くしつつカメラを戻す
		yield return Fade.Out(Color.black, 1f);

		// The camera is put back while the screen is black, so the jump cannot be seen.
		camera.transform.position = prePos;
        camera.transform.rotation = preRot;
		camera.orthographicSize = preSize;

        // 音声フェードアウトを待つ
        yield return se;

		UnityEngine.Object.Destroy(winObjedt);
	}

	/// <summary>
	/// Focuses the camera on the dead princess with a slow-motion zoom suited to the camera mode.
	/// Then it fades the BGM, shows the ui_lose UI for 3.5 seconds, fades to black and puts the
	/// camera's local pose back.
	/// </summary>
	private IEnumerable<IAction> StageEffect_Lose() {
		GameManager.Instance.InputEnable = false;

		//( 姫捜し
		int princessIndex = -1;
		// Takes the first slot holding a dead Princess; living princesses and other members are
		// passed over.
		for (var i = 0; i < 8; ++i) {
			var member = GameManager.Instance.Party.Members[i];
            if (!(member is Princess)) continue;

			if (member.IsDead) {
                princessIndex = i;
				break;
            }
		}

		// 姫の座標を取得
        var princessPiece = GameView.Instance.SlidePanel.Pieces[princessIndex];
        // The focus point is 8 units above the princess's slide-panel piece.
        var princessPos = princessPiece.transform.position + new Vector3(0f, 8f, 0f);

		var camera = GlobalView.Instance.MainCamera;
        var prevPos = camera.transform.localPosition;
        var prevRot = camera.transform.localRotation;

		// 姫にフォーカスを当てる
        if (camera.orthographic) {
			yield return new CoroutineProcessor(ZoomInCamera_Ortho(princessPos));
        } else {
			yield return new CoroutineProcessor(ZoomInCamera_Perspective(princessPos));
        }

        // BGM停止
        var fade = SoundManager.Instance.StopBGM(1f);
        yield return new And(
            fade,
            new Timer(1f)
        );

        // 失敗演出
        var se = SoundManager.Instance.PlaySE("lose");

		// UI読み込み
		var uiPrefabLoading = LoadAsset<GameObject>("ui/game", "ui_lose");
		yield return uiPrefabLoading;
		var uiPrefab = uiPrefabLoading.Result;

		// ここでリザルト画面を出す。ひとまずこうか。
		var loseObjedt = InstantiateGameObject(uiPrefab, GlobalView.Instance.UIRoot, "ui_lose");
        // 3.5秒ほど静止
        yield return new Timer(3.5f);

        // 画面を徐々に暗くする
		yield return Fade.Out(Color.black, 1f);

		// 音声フェードアウトを待つ
        yield return se;
        
		UnityEngine.Object.Destroy(loseObjedt);

		// カメラカーソルをテレポートで戻す
		camera.transform.localPosition = prevPos;
		camera.transform.localRotation = prevRot;
	}

	/// <summary>
	/// Disables input, then runs the 1 second BGM fade and the black fade together.
	/// </summary>
	private IEnumerable<IAction> StageEffect_GiveUp() {
		GameManager.Instance.InputEnable = false;

		// 画面を徐々に暗くする
        var fade = SoundManager.Instance.StopBGM(1f);
        yield return new And(
			fade,
			Fade.Out(Color.black, 1f)
		);
	}

	/// <summary>
	/// Runs three FloatDecel interpolations of t from 0 to 1 over time: one slerps the rotation,
	/// one lerps the position and one lerps the orthographic size. The exact target values are set
	/// afterwards so the camera ends on them whatever the last interpolated t was.
	/// </summary>
	private IEnumerable<IAction> CameraAction_GameStart(Vector3 pos, Quaternion rot, float size, float time) {
		var camera = GlobalView.Instance.MainCamera;

		var prevPos = camera.transform.position;

        var from = camera.transform.localRotation;
        var to   = rot;

		var preSize = camera.orthographicSize;

        var lookAt = new Interpolation<float>(0f, 1f, time, InterpolationAlgorithms.FloatDecel, t => {
            camera.transform.rotation = Quaternion.Slerp(from, to, t);
        });

		var zoom = new Interpolation<float>(0f, 1f, time, InterpolationAlgorithms.FloatDecel, t => {
			camera.transform.position = InterpolationAlgorithms.Vector3Lerp(prevPos, pos, t);
		});

		var zoom2 = new Interpolation<float>(0f, 1f, time, InterpolationAlgorithms.FloatDecel, t => {
			camera.orthographicSize = InterpolationAlgorithms.FloatLerp(preSize, size, t);
		});

        yield return lookAt;
		yield return zoom;
		yield return zoom2;

		camera.transform.position = pos;
		camera.transform.localRotation = rot;
		camera.orthographicSize = size;
	}

	/// <summary>
	/// Sets slow motion to 0.2, turns on motion blur, turns toward the target and moves part of the
	/// way to it over 0.3 seconds. After a 0.4 second hold it turns the blur off and brings
	/// timeScale back to 1.
	/// </summary>
	private IEnumerable<IAction> ZoomInCamera_Perspective(Vector3 targetPos) {
        SoundManager.Instance.PlaySE("slow_eff2");

		Time.timeScale = 0.2f;
		var camera = GlobalView.Instance.MainCamera;
        var prevPos = camera.transform.position;

		// カメラサイズ調整エフェクト
        var blur = camera.GetComponent<UnityStandardAssets.ImageEffects.MotionBlur>();
        blur.enabled = true;

        var from = camera.transform.rotation;

        // 0.3秒掛けて注視点を移動する
		var lookAt = new Interpolation<float>(0f, 1f, 0.3f, InterpolationAlgorithms.FloatDecel, t => {
			SlerpCameraLookAt(camera, from, targetPos, t);
        });

		// t ends at 0.5, so the camera stops halfway: from (0, 0, 0) toward (10, 8, 0) it ends at
		// (5, 4, 0).
		var zoom = new Interpolation<float>(0f, 0.5f, 0.3f, InterpolationAlgorithms.FloatDecel, t => {
			camera.transform.position = InterpolationAlgorithms.Vector3Lerp(prevPos, targetPos, t);
		});

		yield return lookAt;
		yield return zoom;

		yield return new Timer(0.4f);
        blur.enabled = false;

        // 0.3秒掛けて急激に戻す
        yield return new Interpolation<float>(Time.timeScale, 1f, 0.3f, InterpolationAlgorithms.FloatLerp, t => {
			Time.timeScale = t;
        });
	}

	/// <summary>
	/// Same slow-motion sequence as the perspective version, but the orthographic size shrinks to
	/// 28 instead of the camera moving, so the position is left as it was.
	/// </summary>
	private IEnumerable<IAction> ZoomInCamera_Ortho(Vector3 targetPos) {
        SoundManager.Instance.PlaySE("slow_eff2");

		Time.timeScale = 0.2f;
		var camera = GlobalView.Instance.MainCamera;
        var prevSize = camera.orthographicSize;

		// カメラサイズ調整エフェクト
        var blur = camera.GetComponent<UnityStandardAssets.ImageEffects.MotionBlur>();
        blur.enabled = true;


        var from = camera.transform.rotation;

        // 0.3秒掛けて注視点を移動する
		var lookAt = new Interpolation<float>(0f, 1f, 0.3f, InterpolationAlgorithms.FloatDecel, t => {
			SlerpCameraLookAt(camera, from, targetPos, t);
        });

		var zoom = new Interpolation<float>(prevSize, 28f, 0.3f, InterpolationAlgorithms.FloatDecel, t => {
			camera.orthographicSize = t;
        });

		yield return lookAt;
		yield return zoom;

		yield return new Timer(0.4f);

        blur.enabled = false;

        // 0.3秒掛けて急激に戻す
        yield return new Interpolation<float>(Time.timeScale, 1f, 0.3f, InterpolationAlgorithms.FloatLerp, t => {
			Time.timeScale = t;
        });
    }

	/// <summary>
	/// Returns the camera to the given pose over 0.4 seconds with decelerating slerp and lerp, then
	/// sets the exact pose.
	/// </summary>
	private IEnumerable<IAction> ZoomOutCamera_Perspective(Vector3 pos, Quaternion rot) {
		var camera = GlobalView.Instance.MainCamera;

		var prevPos = camera.transform.position;

        var from = camera.transform.localRotation;
        var to   = rot;

        var lookAt = new Interpolation<float>(0f, 1f, 0.4f, InterpolationAlgorithms.FloatDecel, t => {
            camera.transform.rotation = Quaternion.Slerp(from, to, t);
        });

		var zoom = new Interpolation<float>(0f, 1f, 0.4f, InterpolationAlgorithms.FloatDecel, t => {
			camera.transform.position = InterpolationAlgorithms.Vector3Lerp(prevPos, pos, t);
		});

        yield return lookAt;
		yield return zoom;

		camera.transform.position = pos;
        camera.transform.localRotation = rot;
	}
	
	/// <summary>
	/// Like the perspective zoom-out, but it also interpolates the orthographic size to size and
	/// sets all three values exactly at the end.
	/// </summary>
	private IEnumerable<IAction> ZoomOutCamera_Ortho(Vector3 pos, Quaternion rot, float size) {
		var camera = GlobalView.Instance.MainCamera;

		var prevPos = camera.transform.localPosition;
        var prevSize = camera.orthographicSize;

        var from = camera.transform.localRotation;
        var to   = rot;

        var lookAt = new Interpolation<float>(0f, 1f, 0.4f, InterpolationAlgorithms.FloatDecel, t => {
            camera.transform.rotation = Quaternion.Slerp(from, to, t);
        });

		var zoom = new Interpolation<float>(prevSize, size, 0.4f, InterpolationAlgorithms.FloatDecel, t => {
			camera.orthographicSize = t;
        });

		var zoom2 = new Interpolation<float>(0f, 1f, 0.4f, InterpolationAlgorithms.FloatDecel, t => {
			camera.transform.position = InterpolationAlgorithms.Vector3Lerp(prevPos, pos, t);
		});

		yield return lookAt;
		yield return zoom;
		yield return zoom2;

		camera.transform.position = pos;
        camera.transform.localRotation = rot;
		camera.orthographicSize = size;
	}

	// 現在の向きから、指定の位置を注視するように回転を行う
    private void SlerpCameraLookAt(Camera camera, Quaternion from, Vector3 lookAt, float t) {
        var to = Quaternion.LookRotation(lookAt - camera.transform.position);
        camera.transform.rotation = Quaternion.Slerp(from, to, t);
	}

	private void PlayVictoryMotion(IUnitView view) {
		// The listener is not yielded, so the caller's loop goes on at once; each view's victory
		// animation starts after its own random 0 to 0.2 second delay, which staggers the party.
		new ActionListener(new Timer(UnityEngine.Random.Range(0f, 0.2f)), () => {
			view.PlayVictoryAnim();
		});
	}

	private IAction ExecuteEvent(string eventName) {
        // The name must match a public static method on ScenarioEvent that takes no parameters and
        // returns IEnumerable<IAction>; if none matches, GetMethod returns null and the Invoke
        // call throws.
        var method = typeof(ScenarioEvent).GetMethod(eventName, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);

		var result   = (IEnumerable<IAction>)method.Invoke(null, new object[0]);
		// The event name is passed to the processor along with the sequence.
		var listener = new CoroutineProcessor(result, eventName);
		return listener;
	}

    // クリア演出
    // スローエフェクト＋カメラ寄り
    private IEnumerable<IAction> ClearFinishEffect(Vector3 targetPos) {
        Time.timeScale = 0.2f;
		var camera = GlobalView.Instance.MainCamera;

		// カメラサイズ調整エフェクト
        var blur = camera.GetComponent<UnityStandardAssets.ImageEffects.MotionBlur>();
        blur.enabled = true;

        // クリアエフェクト
        var finishEffectPrefabLoad = LoadAsset<GameObject>("effects/effect", "Finish");
        yield return finishEffectPrefabLoad;
		// Parented to the camera's GameObject so the effect follows the camera.
		var effect = InstantiateGameObject(finishEffectPrefabLoad.Result, GlobalView.Instance.MainCamera.gameObject);
		effect.SetActive(true);

        // 音響
        SoundManager.Instance.PlaySE("slow_eff2");

        // 背景を非表示に
        var bg = GameObject.Find("Bg");
        // GameObject.Find only finds active objects, so the reference is kept here to turn the
        // background back on later.
        bg.SetActive(false);

        var from = camera.transform.rotation;
        var prePos = camera.transform.position;
        var preRot = camera.transform.rotation;
        var preSize = camera.orthographicSize;

        // 0.3秒掛けて注視点を移動する
		var lookAt = new Interpolation<float>(0f, 1f, 0.3f, InterpolationAlgorithms.FloatDecel, t => {
			SlerpCameraLookAt(camera, from, targetPos, t);
        });

		var zoom = new Interpolation<float>(preSize, 28f, 0.3f, InterpolationAlgorithms.FloatDecel, t => {
			camera.orthographicSize = t;
        });

		yield return lookAt;
		yield return zoom;

		yield return new Timer(0.4f);

        blur.enabled = false;

        // 0.3秒掛けて急激に戻す
        yield return new Interpolation<float>(Time.timeScale, 1f, 0.3f, InterpolationAlgorithms.FloatLerp, t => {
			Time.timeScale = t;
        });

        // 暗幕
        yield return Fade.Out(Color.white, 0.3f);

        //大分離れた所から見降ろす画角に戻す
	    camera.transform.position = new Vector3(prePos.x, 128f, prePos.z);
        camera.transform.rotation = preRot;
        camera.orthographicSize = 58f;

        // エフェクトオブジェクトを消す
        effect.SetActive(false);

        // 背景を表示に
        bg.SetActive(true);

        // 明幕
        yield return new Timer(0.5f);
        yield return Fade.In(0.3f);
    }
}

}	// namespace Forest
