/*
 * Runs the stage-select scene as one coroutine. It loads the UI prefabs from asset bundles, hooks
 * the list events, then repeats a selection round: check the login bonus, wait for a chapter, then
 * wait for a level. Each round ends in one of these: going back to chapters, a gacha detour,
 * handling an AP shortage through a jem heal or the shop, or confirming and starting the stage.
 * The event handlers only write SelectedChapter, SelectedLevel, SelectedDifficulty and toBack, and
 * Main polls these through Until waits. Restart-class results set AppRestartRequestFlag and cancel
 * the scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Priratix;

namespace Forest
{
	public class LevelSelectScene : SceneBase
	{
		const string enterSE = "enter";

		/// <summary>
		/// Assigned in Main from the instantiated base prefab; its Result and IsFinished let the
		/// waits end when the menu requests the gacha.
		/// </summary>
		LevelSelectMenu levelSelect;
		/// <summary>
		/// Serialized fields for both lists, but Main overwrites them with the components of the
		/// freshly instantiated prefabs.
		/// </summary>
		[SerializeField]
		LevelList levelList;
		[SerializeField]
		ChapterList chapterList;

		int initialChapter;
		Difficulty initialDifficulty;
		/// <summary>
		/// True from the moment a stage is confirmed; while set, the three selection handlers
		/// ignore input, and it is cleared again only when BeginQuestCommand fails without a
		/// restart.
		/// </summary>
		bool isStageSelected;

		/// <summary>
		/// Stores the chapter and difficulty to restore; Main applies them twice, before and after
		/// the gacha guidance tutorial.
		/// </summary>
		public LevelSelectScene(int chapter, Difficulty difficulty)
		{
			initialChapter = chapter;
			initialDifficulty = difficulty;
		}

		public override string Name { get { return "LevelSelect"; } }

		/// <summary>
		/// Raised on a restart-class network result, on gacha AppRestart and on shop AppExit.
		/// </summary>
		public bool AppRestartRequestFlag { get; private set; }

		/// <summary>
		/// Zero means no chapter is chosen, and the loop then waits on the chapter list.
		/// </summary>
		public int SelectedChapter { get; set; }

		/// <summary>
		/// Null means no level picked yet; the level wait ends when a handler sets it.
		/// </summary>
		public string SelectedLevel { get; set; }

		public Difficulty SelectedDifficulty { get; set; }

		/// <summary>
		/// Set only by the back button handler and cleared at the start of each round, so a press
		/// counts only against the current wait.
		/// </summary>
		bool toBack;

		protected override IEnumerable<IAction> Main()
		{
			// Records are looked up by key, so these four sound entries must exist in the sheet;
			// their assets are loaded further down.
			var seProps = PropertyManager.Instance.SEPropertySheet.Records;
			var enterProperty = seProps[enterSE];
			var backProperty = seProps["back"];
			var openProperty = seProps["open"];
			var closeProperty = seProps["close"];

			var assetBundleName = "ui/stage_select";
			var bundleList = new List<string>();
			bundleList.Add(assetBundleName);
			// Retries until the bundle loads, so the LoadAsset calls on it below can rely on it
			// being present.
			yield return LoadAssetBundlesWithInfiniteRetry(bundleList);

			// ニコOnLive時UIの準備
			var uiOnLive = LoadAsset<GameObject>("ui/veldanix", "nico_onlive");
			yield return uiOnLive;
			// The OnLive UI starts hidden and is handed to VeldaNixManager; the reference is set
			// back to null on the normal exit path.
			var OnLiveUI = InstantiateGameObject(uiOnLive.Result, GlobalView.Instance.UIRoot, "nico_onlive");
			OnLiveUI.SetActive(false);
			VeldaNixManager.instance.NicoOnLive = OnLiveUI;

			// UIの準備
			var uiLoad = LoadAsset<GameObject>(assetBundleName, "menu_stage_base");
			yield return uiLoad;
			var ui = InstantiateGameObject(uiLoad.Result, GlobalView.Instance.UIRoot, "stageSelectBase");
			levelSelect = ui.GetComponent<LevelSelectMenu>();

			uiLoad = LoadAsset<GameObject>(assetBundleName, "menu_chapter_list");
			yield return uiLoad;
			var chapter = InstantiateGameObject(uiLoad.Result, GlobalView.Instance.UIRoot, "chapterList");
			chapterList = chapter.GetComponent<ChapterList>();

			uiLoad = LoadAsset<GameObject>(assetBundleName, "menu_level_list");
			yield return uiLoad;
			var level = InstantiateGameObject(uiLoad.Result, GlobalView.Instance.UIRoot, "levelList");
			levelList = level.GetComponent<LevelList>();
			
			uiLoad = LoadAsset<GameObject>(assetBundleName, "info_level_select_check");
			yield return uiLoad;
			var confirm = InstantiateGameObject(uiLoad.Result, GlobalView.Instance.UIRoot, "startConfirm");
			var startConfirm = confirm.GetComponent<LevelSelectConfirm>();

			var confirmLoad = LoadAsset<GameObject>("ui/menu", "jemUseConfirm");
			yield return confirmLoad;
			confirm = InstantiateGameObject(confirmLoad.Result, GlobalView.Instance.UIRoot, "jemUseConfirm");
			var jemUseConfirm = confirm.GetComponent<JemUseConfirm>();
            yield return jemUseConfirm.Setup();

			// Subscribed handlers only record state; Main notices each change on its next Until
			// poll.
			chapterList.OnSelectedListItem += OnSelectedChapter;
			levelList.OnSelectedListItem += OnSelectedLevel;
			levelList.OnSelectedDifficulty += OnSelectedDifficulty;

			levelSelect.Setup();
			yield return chapterList.Setup();

			// Locks both lists while a login bonus is pending.
			UpdateListInteractable();

			BackButton.Instance.OnClicked += OnClickedBackButton;
			// Moving the back button to the first sibling index makes Unity UI draw it beneath the
			// later siblings under the same parent.
			BackButton.Instance.transform.SetAsFirstSibling();
			BackButton.Instance.gameObject.SetActive(true);

			SelectedChapter = initialChapter;
			SelectedDifficulty = initialDifficulty;
			SelectedLevel = null;
			toBack = false;

			yield return enterProperty.LoadAssetWithAppend(this);
			yield return backProperty.LoadAssetWithAppend(this);
			yield return openProperty.LoadAssetWithAppend(this);
			yield return closeProperty.LoadAssetWithAppend(this);

			var chaptersAnimator = chapterList.GetComponent<Animator>();
			var levelsAnimator = levelList.GetComponent<Animator>();
			// A nonzero initial chapter opens straight on the level list with no transition. For
			// example, chapter 3 snaps chapters to OutWait and levels to InWait, and fills the
			// level list for chapter 3.
			if (0 < SelectedChapter)
			{
				SkipAnimation(chaptersAnimator, false);
				SkipAnimation(levelsAnimator, true);
				levelList.SetChapter(SelectedChapter, SelectedDifficulty);
			}
			else
			{
				SkipAnimation(chaptersAnimator, true);
				SkipAnimation(levelsAnimator, false);
			}
			// The fade action is created here but only waited on after the tutorial and the state
			// reset below.
			var fadeAction = Fade.In(0.3f);
			yield return new CoroutineProcessor(ScenarioEvent.Tutorial_GuidanceGacha1());

			// 前回選んでいたチャプター・難易度を反映させる
			SelectedChapter = initialChapter;
			SelectedDifficulty = initialDifficulty;

			// 何かの拍子に前回選択した状態が保存されて、あたかもそこから
			// 始まったように見え続けているような気がしなくもないので…
			toBack = false;
			isStageSelected = false;

			yield return fadeAction;
			// Each pass is one selection round; `continue` keeps the current chapter, so the next
			// pass skips straight to the level wait.
			while (!CoroutineProcessor.Current.IsCanceled)
			{
				// ログインボーナスの取得判定
				toBack = false;
				yield return new CoroutineProcessor(CheckLoginBonus());
				if (AppRestartRequestFlag)
				{
					break;
				}

				// チャプター選択
				if (SelectedChapter == 0)
				{
					// Ends on a chapter pick, a back press, or the base menu finishing, which is
					// how the gacha request arrives.
					yield return new Until(() => SelectedChapter != 0 || toBack || levelSelect.IsFinished);
					// U115-022: LevelSelectMenuで戻るボタンを押したら
					//           MainMenuSceneに戻る様にする場合はtoBackが必要
					if ( toBack )
					{
						break;
					}

					if (levelSelect.Result == LevelSelectMenu.MenuResult.Gacha)
					{
						// Unsubscribing the back button while the gacha scene runs keeps presses
						// there from setting toBack here.
						BackButton.Instance.OnClicked -= OnClickedBackButton;
						// ダイアログを出したり消したりしたときの挙動が気持ち悪いので
						// とりあえずフェードを追加
						yield return Fade.Out(Color.black, 0.3f);
						levelSelect.gameObject.SetActive(false);
						chapterList.gameObject.SetActive(false);
						levelList.gameObject.SetActive(false);
						BackButton.Instance.gameObject.SetActive(false);
						var gachaScene = new GachaScene();
						yield return gachaScene;
						// `yield break` leaves Main at once, skipping the final fade, the OnLive
						// reset and the save at the end.
						if (gachaScene.Result == GachaScene.MenuResult.AppRestart)
						{
							AppRestartRequestFlag = true;
							Cancel();
							yield break;
						}
						levelSelect.gameObject.SetActive(true);
						chapterList.gameObject.SetActive(true);
						levelList.gameObject.SetActive(true);
						UpdateListInteractable();
						// Restores the chapter view, because SelectedChapter is still zero on this
						// path.
						SkipAnimation(chaptersAnimator, true);
						SkipAnimation(levelsAnimator, false);
						BackButton.Instance.gameObject.SetActive(true);
						yield return Fade.In(0.3f);
						BackButton.Instance.OnClicked += OnClickedBackButton;
						levelSelect.Reset();
						continue;
					}

					// Starts the chapter-out and level-in animations, runs the AP tutorial while
					// they play, then waits for both.
					if (SelectedChapter != 0)
					{
						var chapterListAnimation = PlayAnimation(chaptersAnimator, false);
						var levelListAnimation = PlayAnimation(levelsAnimator, true);
						// チュートリアルAP説明
						yield return new CoroutineProcessor(ScenarioEvent.Tutorial_AP());
						// 初回一斉表示時のアニメーションを表示
						yield return new And(
							chapterListAnimation,
							levelListAnimation);
						yield return new CoroutineProcessor(ScenarioEvent.Tutorial_GuidanceDifficlty());
					}
				}
				// Clearing the level forces a fresh pick, and SetChapter refills the list with the
				// current difficulty.
				SelectedLevel = null;
				levelList.SetChapter(SelectedChapter, SelectedDifficulty);

				yield return new Until(() => SelectedLevel != null || toBack || levelSelect.IsFinished);
				if (toBack)
				{
					// チャプター画面に戻るアニメーションを実行
					var chapterListAnimation = PlayAnimation(chaptersAnimator, true);
					var levelListAnimation = PlayAnimation(levelsAnimator, false);
					yield return new And(
						chapterListAnimation,
						levelListAnimation);

					// Zero sends the next pass back to the chapter wait.
					SelectedChapter = 0;
				}
				else if (levelSelect.Result == LevelSelectMenu.MenuResult.Gacha)
				{
					BackButton.Instance.OnClicked -= OnClickedBackButton;
					// ダイアログを出したり消したりしたときの挙動が気持ち悪いので
					// とりあえずフェードを追加
					yield return Fade.Out(Color.black, 0.3f);
					levelSelect.gameObject.SetActive(false);
					levelList.gameObject.SetActive(false);
					chapterList.gameObject.SetActive(false);
					BackButton.Instance.gameObject.SetActive(false);
					var gachaScene = new GachaScene();
					yield return gachaScene;
					if (gachaScene.Result == GachaScene.MenuResult.AppRestart)
					{
						AppRestartRequestFlag = true;
						Cancel();
						yield break;
					}
					// Refills the level list before showing it again, since a chapter is still
					// selected on this path.
					levelList.SetChapter(SelectedChapter, SelectedDifficulty);
					levelSelect.gameObject.SetActive(true);
					levelList.gameObject.SetActive(true);
					chapterList.gameObject.SetActive(true);
					UpdateListInteractable();
					SkipAnimation(chaptersAnimator, false);
					SkipAnimation(levelsAnimator, true);
					BackButton.Instance.gameObject.SetActive(true);
					yield return Fade.In(0.3f);
					BackButton.Instance.OnClicked += OnClickedBackButton;
					yield return new CoroutineProcessor(ScenarioEvent.Tutorial_GuidanceDifficlty());
					levelSelect.Reset();
				}
				else
				{
					// 選んだステージの情報を参照とコスト計算
					var levelData = PropertyManager.Instance.QuestPropertySheet.Records[SelectedLevel];
					var userInfo = UserDataManager.Instance.BasicInfo;
					// Cost depends on difficulty. For example, CurrentAP 5 against a cost of 8
					// opens the shortage dialog.
					if (userInfo.CurrentAP < levelData.Cost(SelectedDifficulty)) // コストに満たないとき
					{
						// AP不足の通知ダイアログ
						var dialog = MessageDialog.Open("ap_shortness_notice");
						yield return dialog;
						// いいえ選択時
						if (dialog.Result == 1)
						{
							continue;
						}
						// APホール情報参照
						var healProperty = PropertyManager.Instance.JemCostPropertySheet.Records["ap_heal"];
						// Without enough jems for ap_heal, the only offer is the shop.
						if (userInfo.NumberOfMagicJems < healProperty.jemCost) // 魔法石が足りないとき
						{
							// ショップへジャンプダイアログ
							var dialogShop = MessageDialog.Open("shop_jump");
							yield return dialogShop;
							// はい選択時
							//	ショップへ
							//	戻ってきたら選択後の状態をリセットしてステージ選択へ戻る
							if (dialogShop.Result == 0)
							{
								BackButton.Instance.OnClicked -= OnClickedBackButton;
								yield return Fade.Out(Color.black, 0.3f);
								levelSelect.gameObject.SetActive(false);
								chapterList.gameObject.SetActive(false);
								levelList.gameObject.SetActive(false);
								BackButton.Instance.gameObject.SetActive(false);
								var shop = new ShopScene(ShopScene.Mode.Default);
								yield return shop;
								if (shop.Result == ShopScene.MenuResult.AppExit)
								{
									AppRestartRequestFlag = true;
									Cancel();
									yield break;
								}
								levelSelect.gameObject.SetActive(true);
								chapterList.gameObject.SetActive(true);
								levelList.gameObject.SetActive(true);
								UpdateListInteractable();
								SkipAnimation(chaptersAnimator, false);
								SkipAnimation(levelsAnimator, true);
								BackButton.Instance.gameObject.SetActive(true);
								yield return Fade.In(0.3f);
								BackButton.Instance.OnClicked += OnClickedBackButton;
							}
						}
						else // 魔法石で回復できるとき
						{
							// Shown in the confirm dialog only. For example, 5 current plus 50 max
							// displays 55.
							int apResult = userInfo.CurrentAP + userInfo.MaxAP; // 回復後のAP計算
							// APホール確認ダイアログ
							jemUseConfirm.Open("ap_heal_confirm", new string[] {
								healProperty.jemCost.ToString(),
								apResult.ToString(),
							});
							yield return jemUseConfirm;
							// キャンセルはステージ選択に戻る
							if (jemUseConfirm.Result == JemUseConfirm.State.Cancel)
							{
								continue;
							}

							// APHealCommand送信
							var apHealCommand = NetworkCommandHelper.ExecuteCommand(() => new ApHealCommand());
							yield return apHealCommand;
							// Unlike the other restart paths, this one does not break. The round
							// finishes, the loop test sees the cancel, and the fade and save at
							// the end still run. Other failures start a new round.
							if (apHealCommand.Result.ResultCode != NetworkResult.Success &&
									apHealCommand.Result.ResultCode.MeansThatAppShouldRestart())
							{
								AppRestartRequestFlag = true;
								Cancel();
							}
						}
					}
					else // コストを満たすとき
					{
						// Runs the confirm dialog's open coroutine, then waits on the dialog
						// itself for a result.
						yield return new CoroutineProcessor(startConfirm.Open(SelectedChapter, SelectedLevel, SelectedDifficulty));
						yield return startConfirm;
						if (startConfirm.Result == LevelSelectConfirm.MenuResult.Ok)
						{
							isStageSelected = true;
							// Until level_1_1 is cleared, this scene sends BeginQuestCommand
							// itself, with the current party and always on Normal, whatever
							// SelectedDifficulty holds. Otherwise the confirm alone ends the loop.
							if (!isFirstStageCleared())
							{
								Party party = PartyGenerator.CreateCurrentParty();
								var questProp = PropertyManager.Instance.QuestPropertySheet.Records[SelectedLevel];

								Func<BeginQuestCommand> cmd = () =>
								{
									return new BeginQuestCommand(
										party.Members.Select(m => m.Property.shortName),
										questProp, Difficulty.Normal, false, false, false);
								};

								var beginQuestCommand = NetworkCommandHelper.ExecuteCommand(cmd);
								yield return beginQuestCommand;
								// On success the loop ends with isStageSelected still true. On a
								// restart result the scene cancels and ends the loop. Other errors
								// unlock selection and start a new round.
								if (beginQuestCommand.Result.ResultCode == NetworkResult.Success)
								{
									break;
								}
								else if (beginQuestCommand.Result.ResultCode.MeansThatAppShouldRestart())
								{
									AppRestartRequestFlag = true;
									Cancel();
									break;
								}
								isStageSelected = false;
							}
							else
							{
								break;
							}
						}
					}
				}
			}
			// Shared exit for back presses, stage starts and cancels that leave through the loop.
			BackButton.Instance.OnClicked -= OnClickedBackButton;
			yield return Fade.Out(Color.black, 0.3f);

			VeldaNixManager.instance.NicoOnLive = null;

			// Persists the chapter list's scroll position into BasicInfo before saving.
			UserDataManager.Instance.BasicInfo.ChapterScrollPos = chapterList.GetScrollPosition();
			SaveDataManager.Instance.Save();
		}

		/// <summary>
		/// Does nothing unless PostedLoginBonus is nonzero. Otherwise it fetches items, shows the
		/// bonus dialog only when GainLoginBonus is positive, and on a restart result sets the flag
		/// and returns before the lists are re-evaluated.
		/// </summary>
		IEnumerable<IAction> CheckLoginBonus()
		{
			// Needs a child named LoginBonus under the UI root; the dialog object is toggled
			// active only while it is shown.
			var bonusDialog = GlobalView.Instance.UIRoot.transform.FindChild("LoginBonus").GetComponent<LoginBonusDialog>();
			if (UserDataManager.Instance.BasicInfo.PostedLoginBonus != 0)
			{
				var getItemCommand = NetworkCommandHelper.ExecuteCommand(() => new GetItemCommand(),
					false, NetworkResult.PostIsEmpty);
				yield return getItemCommand;

				if (getItemCommand.Result.ResultCode == NetworkResult.Success)
				{
					if (0 < getItemCommand.Result.GainLoginBonus)
					{
						bonusDialog.gameObject.SetActive(true);
						yield return bonusDialog.Open(getItemCommand.Result.GainLoginBonus);
						bonusDialog.gameObject.SetActive(false);
					}
				}
				else if (getItemCommand.Result.ResultCode.MeansThatAppShouldRestart())
				{
					AppRestartRequestFlag = true;
					yield break;
				}

				// Re-evaluates the list lock after the fetch, and clears toBack so a press made
				// during bonus handling does not leave the scene.
				UpdateListInteractable();
				toBack = false;
			}
		}

		/// <summary>
		/// Wrapped as an IAction so that two animations can be awaited together with And.
		/// </summary>
		IAction PlayAnimation(Animator animator, bool isEnabled)
		{
			return new CoroutineProcessor(PlayAnimationProcess(animator, isEnabled));
		}

		/// <summary>
		/// Plays In only from OutWait, and Out only from InWait, then waits until the opposite
		/// resting state is reached. In any other state nothing plays and the action finishes at
		/// once.
		/// </summary>
		IEnumerable<IAction> PlayAnimationProcess(Animator animator, bool isEnabled)
		{
			var info = animator.GetCurrentAnimatorStateInfo(0);
			if (isEnabled)
			{
				if (info.fullPathHash == Animator.StringToHash("Base Layer.OutWait"))
				{
					animator.Play(Animator.StringToHash("In"));
					yield return new Until(
						() => animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.InWait"));
				}
			}
			else
			{
				if (info.fullPathHash == Animator.StringToHash("Base Layer.InWait"))
				{
					animator.Play(Animator.StringToHash("Out"));
					yield return new Until(
						() => animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.OutWait"));
				}
			}
		}

		/// <summary>
		/// A normalized time of 1.0 jumps to the end of the resting state with no transition.
		/// </summary>
		void SkipAnimation(Animator animator, bool isEnabled)
		{
			if (isEnabled)
			{
				animator.Play("InWait", 0, 1.0f);
			}
			else
			{
				animator.Play("OutWait", 0, 1.0f);
			}
		}

		/// <summary>
		/// While a login bonus is pending both lists are locked. Otherwise they are locked only
		/// when level_1_1 is cleared and the free gacha is not yet done.
		/// </summary>
		void UpdateListInteractable()
		{
			if (UserDataManager.Instance.BasicInfo.PostedLoginBonus != 0)
			{
				chapterList.interactable = false;
				levelList.interactable = false;
			}
			else
			{
				var isInteractable = isGachaTutorialFinished() || !isFirstStageCleared();
				chapterList.interactable = isInteractable;
				levelList.interactable = isInteractable;
			}
		}

		bool isGachaTutorialFinished()
		{
			return UserDataManager.Instance.BasicInfo.FreeGachaIsDone;
		}

		/// <summary>
		/// True when level_1_1 on Normal has a clear count above zero; a missing entry counts as
		/// not cleared.
		/// </summary>
		bool isFirstStageCleared()
		{
			if (UserDataManager.Instance.StageClearInfos.ContainsKey("level_1_1"))
			{
				var clearInfo = UserDataManager.Instance.StageClearInfos["level_1_1"].GetLevelClearInfo(Difficulty.Normal);
				return 0 < clearInfo.ClearCount;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Refreshes the level list immediately with the current difficulty, so it is ready before
		/// the animation shows it.
		/// </summary>
		void OnSelectedChapter(int chapter)
		{
			if (isStageSelected) return;
			SelectedChapter = chapter;
			levelList.SetChapter(chapter, SelectedDifficulty);
			SoundManager.Instance.PlaySE(enterSE);
		}

		void OnSelectedLevel(string level)
		{
			if (isStageSelected) return;
			SelectedLevel = level;
			SoundManager.Instance.PlaySE(enterSE);
		}

		void OnSelectedDifficulty(Difficulty difficulty)
		{
			if (isStageSelected) return;
			SelectedDifficulty = difficulty;
			SoundManager.Instance.PlaySE(enterSE);
		}

		/// <summary>
		/// Only raises the flag; Main reacts to it at its next Until check.
		/// </summary>
		void OnClickedBackButton()
		{
			toBack = true;
		}
	}
}
