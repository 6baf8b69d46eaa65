/*
 * Plays one quest from loading to result. The constructor captures the party, quest, difficulty,
 * capture index and boost flags into a ScoreSheet. Main sets the quest lighting, runs
 * InitializeProcess while the tips screen is shown, then plays each wave as a WaveScene and offers
 * a continue on a loss. After the waves it computes the star mask and reports the outcome with
 * EndQuestCommand. On a win the server accepted, it updates clear rewards through OnLevelCleared,
 * then saves and restores the lighting it replaced.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Priratix;

namespace Forest
{
	/// <summary>
	/// ゲーム画面のシーンです.
	/// </summary>
	public class GameScene : SceneBase
	{
		public const int NumberOfTreasureExchangeJems = 10;

		/// <summary>
		/// シーンの名前を取得します.
		/// </summary>
		public override string Name
		{
			get { return "Game"; }
		}

		/// <summary>
		/// 選択したチャプターを取得します．
		/// </summary>
		[DebugEntity(Caption="チャプター", Order=100, Separate=true)]
		public int CurrentChapter { get; private set; }

		/// <summary>
		/// 選択したクエストを取得します.
		/// </summary>
		[DebugEntity(Caption="クエスト", Order=110)]
		public QuestProperty CurrentQuest { get; private set; }

		/// <summary>
		/// 現在のウェーブ番号を取得します.
		/// </summary>
		[DebugEntity(Caption="WAVE", Order=120)]
		public int CurrentWaveNumber { get; private set; }

		/// <summary>
		/// 総ウェーブ数を取得します.
		/// </summary>
		[DebugEntity(Caption="WAVE 数", Order=130)]
		public int NumberOfWaves
		{
			get { return numOfWaves; }
		}

		public WaveScene CurrentWaveScene
		{
			get { return subScene; }
		}

		/// <summary>
		/// 現在のレベルデータを取得します.
		/// </summary>
		[DebugEntity(Caption="レベルデータ", Order=200)]
		public PropertySheet<int, LevelData> CurrentLevel { get; private set; }
		Party party;
		/// <summary>
		/// -1 is the default, and ContinueScene is told a capture is in play only when this is 0 or
		/// more.
		/// </summary>
		int captureIndex = -1;
		/// <summary>
		/// The wave the loop starts from; the optional waveNo argument lets play begin past wave 1.
		/// </summary>
		int beginWaveNo = 1;
		/// <summary>
		/// Stays 1 until InitializeProcess sets it to the number of level records.
		/// </summary>
		int numOfWaves = 1;
		Difficulty difficulty;
		WaveScene subScene;
		bool expBoost;
		bool bonusBoost;
		/// <summary>
		/// Holds the first captured enemy symbol reported by any wave; later captures are ignored.
		/// </summary>
		string capturedEnemy;
		/// <summary>
		/// Number of chapters cleared before this quest, compared after a clear to decide whether
		/// the AP maximum goes up.
		/// </summary>
		int prevClearedChaptures;

		/// <summary>
		/// 選択した難易度を取得します．
		/// </summary>
		[DebugEntity(Caption="難易度", Order=210)]
		public Difficulty Difficulty
		{
			get { return difficulty; }
		}

		public int CaptureIndex
		{
			get
			{
				return captureIndex;
			}
		}

		public bool ExpBoostIsEnable
		{
			get
			{
				return expBoost;
			}
		}

		public bool BonusBoostIsEnable
		{
			get
			{
				return bonusBoost;
			}
		}

		ScoreSheet scoreSheet;

		[DebugEntity(Caption="結果", Order=500, Separate=true)]
		public ScoreSheet ScoreSheet
		{
			get { return scoreSheet; }
		}

		public GameScene(Party party, int chapter, string levelName, Difficulty difficulty, int captureIndex, bool expBoost, int waveNo = 1)
		{
			if(party == null)
			{
				throw new System.ArgumentNullException("party");
			}

			if(string.IsNullOrEmpty(levelName))
			{
				throw new System.ArgumentException("levelName");
			}

			this.party = party;
			this.CurrentChapter = chapter;
			this.CurrentQuest = PropertyManager.Instance.QuestPropertySheet.Records[levelName];
			this.difficulty = difficulty;

			this.captureIndex = captureIndex;
			this.expBoost = expBoost;
			// ログインボーナスによる経験値ブーストの有無
			this.bonusBoost = UserDataManager.Instance.BasicInfo.LoginBonusExpBoostIsEnabled;
			this.beginWaveNo = waveNo;

			this.scoreSheet = new ScoreSheet(party, chapter, CurrentQuest, difficulty, captureIndex, expBoost, bonusBoost);
		}

		/// <summary>
		/// シーンのメイン処理を行います.
		/// </summary>
		/// <returns>メイン処理。</returns>
		protected override IEnumerable<IAction> Main()
		{
			var result = GameResult.Win;

			yield return Throbber.Instance.Open(1.0f);

			// クレアニコニコ生放送
			var tips_resource = ScenarioEvent.GetTipsAssets();
			string tipsAssetBundle = tips_resource[0];
			string tipsAsset = tips_resource[1];
			string tipsMessage = tips_resource[2];
			var uiOnLive = LoadAsset<GameObject>("ui/veldanix", "nico_onlive");
			yield return uiOnLive;
			var OnLiveUI = InstantiateGameObject(uiOnLive.Result, GlobalView.Instance.UIRoot, "nico_onlive");
			OnLiveUI.SetActive(false);
			VeldaNixManager.instance.NicoOnLive = OnLiveUI;

			#region ライト初期化

			var light = GlobalView.Instance.MainLight;

			// The current light and ambient settings are saved here and written back at the end of
			// Main.
			var prevLightRot = light.transform.localRotation;
			var prevLightColor = light.color;
			var prevAmbientColor = RenderSettings.ambientLight;
			var prevLightIntensity = light.intensity;
			var prevShadowStrength = light.shadowStrength;

			light.transform.localRotation = Quaternion.Euler(CurrentQuest.LightAngle);
			light.color = CurrentQuest.LightColor;
			light.intensity = CurrentQuest.lightIntensity;
			light.shadowStrength = CurrentQuest.shadowStrength;
			RenderSettings.ambientLight = CurrentQuest.AmbientColor;

			#endregion

			// チュートリアル(フレンドキャプター)中だったら、解放されるかもしれないので
			// 現在のクリア数を記録しておく
			var levelInfoDict = UserDataManager.Instance.StageClearInfos;
			prevClearedChaptures = levelInfoDict.CountClearedChaptersAll();

			// 最低限のアセットをロード

			yield return LoadAssetBundlesWithInfiniteRetry(
				tipsAssetBundle
				);

			// ローディング中に初期化処理を入れてみる
			var initializeAction = new CoroutineProcessor(InitializeProcess());


			// InitializeProcess runs as the action shown with the tips. The wave loop reads
			// CurrentLevel and numOfWaves, which that process sets, so it relies on the process
			// having finished here.
			yield return ScenarioEvent.Tips(
				tipsAssetBundle,
				tipsAsset,
				tipsMessage,
				initializeAction
				);


			// メインループ

			string currentBgm = string.Empty;
			for(int wave = this.beginWaveNo; wave <= numOfWaves; ++wave)
			{
				CurrentWaveNumber = wave;
				subScene = null;
				beginWaveNo = 1;

				var bgmSymbol = CurrentLevel.Records[wave].bgm;
				// BGM is loaded and played only when the wave's symbol differs from what is
				// playing; currentBgm is null or empty after a stop or a continue.
				if(string.IsNullOrEmpty(currentBgm) || currentBgm != bgmSymbol)
				{
					currentBgm = bgmSymbol;
					var bgmProperty = PropertyManager.Instance.BGMPropertySheet.Records[currentBgm];
					yield return bgmProperty.LoadWithAppend(this);
					SoundManager.Instance.PlayBGM(currentBgm);
				}

				subScene = new WaveScene();
				yield return subScene;

				if (capturedEnemy == null)
				{
					if (subScene.CapturedEnemySymbol != null)
					{
						capturedEnemy = subScene.CapturedEnemySymbol;
					}
				}

				// On a loss the player can retire, restart or continue. A continue fully heals
				// every party member and clears their conditions, deletes all traps and sets bombs
				// to 3. It then decrements wave so the for loop replays the same wave, with the
				// BGM reloaded.
				if(subScene.Result == GameResult.Lose)
				{
					var continueScene = new ContinueScene(this.captureIndex >= 0);
					yield return continueScene;

					if(continueScene.Result == ContinueResult.Retire)
					{
						result = GameResult.Lose;
						break;
					}
					else if(continueScene.Result == ContinueResult.AppRestart)
					{
						result = GameResult.AppRestart;
						break;
					}
					else if(continueScene.Result == ContinueResult.Continue)
					{
						foreach(var member in GameManager.Instance.Party.Members)
						{
							member.Heal(null, null, member.Status.MaxHp, true);
							member.Conditions.Clear();
						}
						foreach(var trap in GameManager.Instance.Traps)
						{
							trap.Delete();
						}
						GameManager.Instance.BombCount = 3;
						--wave;
						currentBgm = null;
					}
				}
				else if(subScene.Result == GameResult.GiveUp)
				{
					result = GameResult.GiveUp;
					break;
				}

				// Fades the BGM out only when the next wave's record names a different track.
				// Example with tracks A, A, B: nothing stops after wave 1, A fades over 1 second
				// after wave 2, and wave 3 starts B.
				if(currentBgm != null && wave < CurrentLevel.Records.Count() && CurrentLevel.Records[wave + 1].bgm != currentBgm)
				{
					yield return SoundManager.Instance.StopBGM(1.0f);
					currentBgm = null;
				}
			}
			subScene = null;

			// ここでは勝利条件の計算だけ行い、結果の表示はリザルトに行う

			VictoryConditionManager.Instance.OnEndGame(result);

			int starMask = VictoryConditionManager.Instance.StarMask;

			scoreSheet.Result = result;
			scoreSheet.StarMask = starMask;

			// Copies each member's death into the score sheet by index, for all
			// Party.NumberOfMembers slots.
			for(int i = 0; i < Party.NumberOfMembers; ++i)
			{
				scoreSheet.Units[i].IsDead = party.Members[i].IsDead;
			}

			// An app restart skips the server report; otherwise the result, star mask and short
			// names of dead units are sent.
			if(result != GameResult.AppRestart)
			{
				// クリア扱いなら、ここでサーバに報告

				var endQuestCommand = NetworkCommandHelper.ExecuteCommand(
					() =>
					new EndQuestCommand(
						CurrentQuest,
						difficulty,
						result,
						starMask,
						scoreSheet.Units.Where(u => u.IsDead).Select(u => u.CurrentUnit.Property.shortName)
						),
					false
					);

				yield return endQuestCommand;

				// Success on a win records clear rewards. A restart code marks the sheet
				// AppRestart, and any other failure turns the result into GiveUp.
				if (endQuestCommand.Result.ResultCode == NetworkResult.Success)
				{
					if (result == GameResult.Win)
					{
						OnLevelCleared();
					}
				}
				else if (endQuestCommand.Result.ResultCode.MeansThatAppShouldRestart())
				{
					scoreSheet.Result = GameResult.AppRestart;
				}
				else
				{
					scoreSheet.Result = GameResult.GiveUp;
				}
			}

			yield return Throbber.Instance.Close();
			yield return Fade.Out(Color.black, 0.3f);

			VeldaNixManager.instance.NicoOnLive = null;

			// Saving runs after the fade-out and before the lighting is restored.
			yield return SaveDataManager.Instance.Save();

			#region ライトを戻す

			light.transform.localRotation = prevLightRot;
			light.color = prevLightColor;
			light.intensity = prevLightIntensity;
			light.shadowStrength = prevShadowStrength;
			RenderSettings.ambientLight = prevAmbientColor;

			#endregion
		}

		/// <summary>
		/// Loads the main bundles and initializes GameManager, GameView and the victory conditions.
		/// It then reads the level data into CurrentLevel and numOfWaves and hides the back button.
		/// </summary>
		IEnumerable<IAction> InitializeProcess()
		{
			// メインアセットバンドルを読む

			yield return LoadAssetBundlesWithInfiniteRetry(
				"gameview",
				"ui/game",
				"effects/effect",
				"gameview/light",
				"effects/attack_effects"
				);

			// GameManager 初期化
			GameManager.Instance.Initialize(this.difficulty, CurrentQuest, party, captureIndex);

			// ビュー初期化
			yield return GameView.Instance.Initialize(this);

			VictoryConditionManager.Instance.OnBeginGame(this);

			// レベルデータ読む
			var levelDataReading = LevelDataReader.Read(this, CurrentQuest.symbol);
			yield return levelDataReading;
			CurrentLevel = levelDataReading.Result;
			numOfWaves = CurrentLevel.Records.Count;

			BackButton.Instance.gameObject.SetActive(false);
		}

		/// <summary>
		/// Fills in score-sheet rewards after a won quest the server accepted. A ClearCount of
		/// exactly 1 is treated as the first clear, and more cleared chapters than at the start
		/// sets ApMaxUp.
		/// </summary>
		void OnLevelCleared()
		{
			var unitInfoDict = UserDataManager.Instance.Units;
			var stageClearInfoDict = UserDataManager.Instance.StageClearInfos;
			var clearinfo = stageClearInfoDict[CurrentQuest.symbol].GetLevelClearInfo(this.difficulty);
			bool isFirstClear = (clearinfo.ClearCount == 1);

			if (prevClearedChaptures < stageClearInfoDict.CountClearedChaptersAll())
			{
				this.scoreSheet.ApMaxUp = true;
			}

			if (capturedEnemy != null)
			{
				this.scoreSheet.JoinedUnit = unitInfoDict[capturedEnemy];
			}
			// Assigned after the captured enemy, so on a first Normal clear the quest's tutorial
			// unit replaces it as JoinedUnit.
			if (isFirstClear && CurrentQuest.TutorialJoin != null && this.difficulty == Difficulty.Normal)
			{
				this.scoreSheet.JoinedUnit = unitInfoDict[CurrentQuest.TutorialJoin.symbol];
			}
			if (isFirstClear && this.difficulty == Difficulty.Normal)
			{
				UserDataManager.Instance.BasicInfo.ChapterScrollPos = 1.0f;
			}
		}
	}
}
