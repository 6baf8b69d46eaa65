/*
 * Builds the scripted actions shown around battles and menus: tutorial popups, tips windows and
 * guidance dialogs. Each is an IAction sequence that a CoroutineProcessor steps through.
 * Conditions come from stored progress, namely try and clear counts per level looked up by a name
 * built from chapter and stage, and from persistent event flags in UserDataManager's basic info. A
 * tutorial popup first loads and instantiates its image prefab from an asset bundle, then
 * optionally fades in, waits half a second of unscaled time and opens a tutorial message dialog.
 * Many battle tutorials fall back to a plain fade-in once their condition no longer holds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Priratix;

namespace Forest
{
    public class ScenarioEvent
    {
		#region Resource dictionary
		/// <summary>
		/// One row per tip. The columns are in the same order as the assetBundle, prefab and label
		/// arguments that TutorialEvent and Tips take. GetTipsAssets copies a row out column by
		/// column, and TipsCount divides the element count by 3, so the array must keep exactly
		/// three columns.
		/// </summary>
		static readonly string[,] tips_resource_array = new string[,] {
			{ "ui/tutorial/lynchtips", 		"lynchTips",		"tips_lynch" 		},
			{ "ui/tutorial/ironcladtips",	"ironcladTips",		"tips_ironclad" 	},
			{ "ui/tutorial/coveringtips",	"coveringTips",		"tips_covering" 	},
			{ "ui/tutorial/crossfiretips",	"crossfireTips",	"tips_crossfire" 	},
			{ "ui/tutorial/bingotips",		"bingoTips",		"tips_bingo" 		},

			{ "ui/tutorial/princessexplain",	"princessExplain",	"tips_princess" 	},
			{ "ui/tutorial/swordexplain", 		"swordExplain",		"tips_sword" 		},
			{ "ui/tutorial/shieldexplain",		"shieldExplain",	"tips_shield" 		},
			{ "ui/tutorial/archerexplain",		"archerExplain",	"tips_bow" 			},
			{ "ui/tutorial/mageexplain",		"mageExplain",		"tips_mage" 		},
			{ "ui/tutorial/trapexplain",		"trapExplain",		"tips_trap" 		},

			{ "ui/tutorial/firstdeath",		"firstDeath",		"tips_dead" 		},
			{ "ui/tutorial/raceadvantage",	"raceAdvantage",	"tips_advantage" 	},
			{ "ui/tutorial/getunittips",	"getUnitTips",		"tips_getunit" 		},
			{ "ui/tutorial/levelcaptips",	"levelCapTips",		"tips_levelcap" 	},
			{ "ui/tutorial/awakeningleveltips","awakeningLevelTips","tips_awakeninglevel" 	},

			{ "ui/tutorial/badstatus",		"badStatus",		"tips_badstatus" 		},

		};
		#endregion

		/// <summary>
		/// Returns a new processor around the 0.3-second fade-in on each call. Individual tutorials
		/// use it as their fallback when they skip the popup.
		/// </summary>
		public static IAction DefaultEvent()
        {
            return new CoroutineProcessor(DefaultEvent_Coroutine());
        }

        public static IEnumerable<IAction> DefaultEvent_Coroutine()
        {
            yield return Fade.In(0.3f);
        }

        #region Flags

        /// <summary>
        /// The flags persist in the user's basic info. This class only ever sets them to true.
        /// </summary>
        public static bool GetEventFlag(EventFlags index)
        {
            return UserDataManager.Instance.BasicInfo.GetEventFlag(index);
        }

        public static void SetEventFlag(EventFlags index)
        {
            UserDataManager.Instance.BasicInfo.SetEventFlag(index, true);
        }

        #endregion

        #region Level clear information

        /// <summary>
        /// The key is built as "level_" + chapter + "_" + stage; for example, chapter 2 stage 3
        /// gives "level_2_3". The method returns 0 when the level has no record, or has one but no
        /// entry for this difficulty.
        /// </summary>
        public static int GetLevelTryCount(int chapter, int stage, Difficulty difficulty = Difficulty.Normal)
        {
            var levelNameSB = new StringBuilder("level_");
            levelNameSB.Append(chapter);
            levelNameSB.Append("_");
            levelNameSB.Append(stage);
            var levelName = levelNameSB.ToString();
            StageClearInfo clearInfo;
            if (UserDataManager.Instance.StageClearInfos.TryGetValue(levelName, out clearInfo)) {
                var levelClearInfo = clearInfo.GetLevelClearInfo(difficulty);
                if (levelClearInfo == null) return 0;
                return levelClearInfo.TryCount;
            }
            return 0;
        }

        /// <summary>
        /// Sums Normal, Hard and Hell. The try-count tutorials compare this total with 1, so they
        /// show only while exactly one attempt is recorded across all difficulties. For example, 1
        /// + 0 + 0 shows the popup, while 1 + 1 + 0 = 2 skips it.
        /// </summary>
        public static int GetLevelTryCountAllDifficulties(int chapter, int stage)
        {
            return GetLevelTryCount(chapter, stage) + GetLevelTryCount(chapter, stage, Difficulty.Hard) + GetLevelTryCount(chapter, stage, Difficulty.Hell);
        }

        /// <summary>
        /// Same key building and missing-entry handling as GetLevelTryCount, but returns ClearCount
        /// instead of TryCount.
        /// </summary>
        public static int GetLevelClearCount(int chapter, int stage, Difficulty difficulty = Difficulty.Normal)
        {
            var levelNameSB = new StringBuilder("level_");
            levelNameSB.Append(chapter);
            levelNameSB.Append("_");
            levelNameSB.Append(stage);
            var levelName = levelNameSB.ToString();
            StageClearInfo clearInfo;
            if (UserDataManager.Instance.StageClearInfos.TryGetValue(levelName, out clearInfo)) {
                var levelClearInfo = clearInfo.GetLevelClearInfo(difficulty);
                if (levelClearInfo == null) return 0;
                return levelClearInfo.ClearCount;
            }
            return 0;
        }

        public static int GetLevelClearCountAllDifficulties(int chapter, int stage)
        {
            return GetLevelClearCount(chapter, stage) + GetLevelClearCount(chapter, stage, Difficulty.Hard) + GetLevelClearCount(chapter, stage, Difficulty.Hell);
        }

        /// <summary>
        /// Delegates to the dictionary extension, using the current user's stage records.
        /// </summary>
        public static int CountClearedChapters(Difficulty difficulty = Difficulty.Normal)
        {
            return UserDataManager.Instance.StageClearInfos.CountClearedChapters(difficulty);
        }

        #endregion

        // Tutorial images are loaded from bundle.

        public static IAction TutorialEvent(string assetBundle, string prefab, bool withoutFade, string label, params string[] values)
        {
			// Takes its scene from GameView's current wave scene, so it relies on a battle view
			// being active. The menu tutorials call the overload that takes the scene explicitly.
			var scene = GameView.Instance.OwnerScene.CurrentWaveScene;
            return new CoroutineProcessor(TutorialEvent_Coroutine(scene, assetBundle, prefab, withoutFade, label, values));
        }
		public static IAction TutorialEvent(SceneBase scene, string assetBundle, string prefab, bool withoutFade, string label, params string[] values)
		{
			return new CoroutineProcessor(TutorialEvent_Coroutine(scene, assetBundle, prefab, withoutFade, label, values));
		}

		/// <summary>
		/// Wraps a load-then-instantiate coroutine as an IAction&lt;GameObject&gt;. IsFinished
		/// follows the inner processor, and Result stays null until the last step has instantiated
		/// the prefab.
		/// </summary>
		private class TutorialImageLoader : IAction, IAction<GameObject>
		{
			IAction process;
			GameObject result;

			public TutorialImageLoader(SceneBase scene, string assetBundle, string prefab)
			{
				process = new CoroutineProcessor(LoadProcess(scene, assetBundle, prefab));
			}

			public bool IsFinished {
				get { return process.IsFinished; }
			}

			public GameObject Result {
				get { return result; }
			}

			private IEnumerable<IAction> LoadProcess(SceneBase scene, string assetBundle, string prefab)
			{
				// The bundle load is awaited before LoadAsset asks for the prefab inside it. The
				// loaded asset is then instantiated with null parent arguments.
				yield return scene.LoadAssetBundlesWithInfiniteRetry(assetBundle);
				var loading = scene.LoadAsset<GameObject>(assetBundle, prefab);
				yield return loading;
				result = scene.InstantiateGameObject(loading.Result, null, null);
			}


		}

		public static IAction<GameObject> LoadTutorialImage(SceneBase scene, string assetBundle, string prefab)
		{
			return new TutorialImageLoader(scene, assetBundle, prefab);
		}


        /// <summary>
        /// The steps run in this order: load and instantiate the image, optionally run
        /// DefaultEvent's fade-in, wait 0.5 seconds of unscaled time, then open the tutorial dialog
        /// with the label and format values. The death and pinch tutorials pass withoutFade as true
        /// and so skip the fade.
        /// </summary>
        private static IEnumerable<IAction> TutorialEvent_Coroutine(SceneBase scene, string assetBundle, string prefab, bool withoutFade, string label, string[] values)
        {
			var tutorialImageLoading = LoadTutorialImage(scene, assetBundle, prefab);
			yield return tutorialImageLoading;
			var image = tutorialImageLoading.Result;

			if (!withoutFade) {
                yield return DefaultEvent();
            }

            yield return new UnscaledTimer(0.5f);
            yield return MessageDialog.OpenTutorial(label, image, values);
        }

		/// <summary>
		/// Captures the current scene and wraps Tips_Coroutine. action is the work that runs while
		/// the tips window is shown.
		/// </summary>
		public static IAction Tips(string assetBundle, string prefab, string label, IAction action, params string[] values)
		{
			var scene = (SceneBase)Scene.Current;
			return new CoroutineProcessor(Tips_Coroutine(scene, assetBundle, prefab, label, action, values));
		}

		private static IEnumerable<IAction> Tips_Coroutine(SceneBase scene, string assetBundle, string prefab, string label, IAction action, string[] values)
		{
            // ずらす
			var loadWindow = scene.LoadAsset<GameObject>("ui/menu", "TipsWindow");
			// The window prefab and the tip image are both loaded before anything on screen
			// changes.
			yield return loadWindow;

			var tutorialImageLoading = LoadTutorialImage(scene, assetBundle, prefab);
			yield return tutorialImageLoading;
			var image = tutorialImageLoading.Result;

			// The throbber is closed before its transform is saved and changed.
			yield return Throbber.Instance.Close();

			var transform = Throbber.Instance.gameObject.transform as RectTransform;
			// Saves the throbber's anchored position and size, which the end of the coroutine
			// restores. Meanwhile it is moved to y = 90 and shrunk to 48 by 48.
			var backupPos = transform.anchoredPosition;
			var backupSize = transform.sizeDelta;
			var pos = transform.anchoredPosition; pos.y = 90.0f; transform.anchoredPosition = pos;
			transform.sizeDelta = new Vector2(48.0f, 48.0f);

			// The window is instantiated under the GUI canvas.
			var obj = scene.InstantiateGameObject(loadWindow.Result, GlobalView.Instance.GUICanvas.gameObject, null);
			var tips = obj.GetComponent<TipsWindow>();

			tips.Open(label, image, values);
			// Input to the window stays blocked until the caller's action has run and the throbber
			// has closed again.
			tips.interactable = false;
			// Each call moves its object to the end, leaving the order tips window, message
			// dialog, throbber. The throbber therefore draws above both.
			tips.transform.SetAsLastSibling();
			MessageDialog.Instance.transform.SetAsLastSibling();
			Throbber.Instance.gameObject.transform.SetAsLastSibling();

			// Waits until the window reports it is open, then runs Throbber.Open(0) and the
			// caller's action together through And.
			yield return new Until(() => tips.IsOpend);
			yield return new And(Throbber.Instance.Open(0.0f), action);

			var closeAction = Throbber.Instance.Close();
			yield return closeAction;

			tips.interactable = true;
			// Yielding the window waits on it as an action. It becomes interactable only here and
			// is destroyed once that wait ends.
			yield return tips;
			GameObject.Destroy(tips.gameObject);

            // 戻す
			transform.anchoredPosition = backupPos;
			transform.sizeDelta = backupSize;
		}

        #region Individual tutorial

        /// <summary>
        /// Because this is an iterator, SetEventFlag runs only when the sequence is first stepped,
        /// not when the method is called. The flag is therefore set before the popup opens, and the
        /// fade is skipped.
        /// </summary>
        public static IEnumerable<IAction> Tutorial_PlayerCharacterDeath()
        {
            SetEventFlag(EventFlags.Tutorial_Dead);

            yield return TutorialEvent("ui/tutorial/firstdeath", "FirstDeath", true, "tutorial_dead");
        }

        /// <summary>
        /// Same order as the death tutorial: set the flag first, then show the pinch popup without
        /// a fade.
        /// </summary>
        public static IEnumerable<IAction> Tutorial_PrincessPinch()
        {
            SetEventFlag(EventFlags.Tutorial_Pinch);

            yield return TutorialEvent("ui/tutorial/firstpinch", "FirstPinch", true, "tutorial_pinch");
        }

        /// <summary>
        /// Checks only Normal clears of level 1-1. Both popups show in sequence until the first
        /// Normal clear.
        /// </summary>
        public static IEnumerable<IAction> FirstBattle()
        {
			int clearCount = GetLevelClearCount(1, 1);
            if (clearCount < 1) {
				yield return TutorialEvent("ui/tutorial/firstbattle", "FirstBattle", false, "tutorial_1_1");
				yield return TutorialEvent("ui/tutorial/firstbattle2", "FirstBattle2", false, "tutorial_1_1b");
			} else {
				yield return DefaultEvent();
			}
		}

		/// <summary>
		/// Also keyed on Normal clears of level 1-1, not on a level of its own.
		/// </summary>
		public static IEnumerable<IAction> MoveExplain()
		{
			int clearCount = GetLevelClearCount(1, 1);
			if (clearCount < 1) {
				yield return TutorialEvent("ui/tutorial/moveexplain", "MoveExplain", false, "tutorial_1_2");
			} else {
				yield return DefaultEvent();
			}
		}

		/// <summary>
		/// Two popups in a row, under the same condition as FirstBattle.
		/// </summary>
		public static IEnumerable<IAction> BombExplain()
        {
			int clearCount = GetLevelClearCount(1, 1);
            if (clearCount < 1) {
                yield return TutorialEvent("ui/tutorial/bombexplain", "BombExplain", false, "tutorial_1_3");
                yield return TutorialEvent("ui/tutorial/bombexplain2", "BombExplain2", false, "tutorial_1_3b");
            } else {
                yield return DefaultEvent();
            }
        }

        /// <summary>
        /// Shows only when level 1-2 has exactly one recorded try across all difficulties. A total
        /// of 0, or 2 or more, falls back to the fade.
        /// </summary>
        public static IEnumerable<IAction> ArcherEnemy()
        {
            int tryCount = GetLevelTryCountAllDifficulties(1, 2);
            if (tryCount == 1) {
                yield return TutorialEvent("ui/tutorial/archerenemy", "ArcherEnemy", false, "tutorial_2_1");
            } else {
                yield return DefaultEvent();
            }
        }

        public static IEnumerable<IAction> ShieldEnemy()
        {
            int tryCount = GetLevelTryCountAllDifficulties(1, 3);
            if (tryCount == 1) {
                yield return TutorialEvent("ui/tutorial/shieldenemy", "ShieldEnemy", false, "tutorial_3_1");
            } else {
                yield return DefaultEvent();
            }
        }

		/// <summary>
		/// Keyed on Normal clears of level 1-4 rather than on a try count.
		/// </summary>
		public static IEnumerable<IAction> CrossFire()
		{
			int clearCount = GetLevelClearCount(1, 4);
			if (clearCount < 1) {
				yield return TutorialEvent("ui/tutorial/crossfire", "CrossFire", false, "tutorial_4_2");
			} else {
				yield return DefaultEvent();
			}
		}

        public static IEnumerable<IAction> MageEnemy()
        {
            int tryCount = GetLevelTryCountAllDifficulties(1, 5);
            if (tryCount == 1) {
                yield return TutorialEvent("ui/tutorial/mageenemy", "MageEnemy", false, "tutorial_5_1");
            } else {
                yield return DefaultEvent();
            }
        }

        /// <summary>
        /// Keyed on Normal clears of level 2-1.
        /// </summary>
        public static IEnumerable<IAction> RaceAdvantage()
        {
            int clearCount = GetLevelClearCount(2, 1);
            if (clearCount < 1) {
                yield return TutorialEvent("ui/tutorial/raceadvantage", "RaceAdvantage", false, "tutorial_advantage");
            } else {
                yield return DefaultEvent();
            }
        }

		/// <summary>
		/// Keyed on Normal clears of level 2-2.
		/// </summary>
		public static IEnumerable<IAction> BadStatus()
		{
			int clearCount = GetLevelClearCount(2, 2);
			if (clearCount < 1) {
				yield return TutorialEvent("ui/tutorial/badstatus", "BadStatus", false, "tutorial_badstatus");
			} else {
				yield return DefaultEvent();
			}
		}
        /// <summary>
        /// The remaining field tutorials follow the same exactly-one-try rule for their own level:
        /// 2-3 here, then 3-2, 4-3, 5-3 and 6-3.
        /// </summary>
        public static IEnumerable<IAction> PavementField()
        {
            int tryCount = GetLevelTryCountAllDifficulties(2, 3);
            if (tryCount == 1) {
                yield return TutorialEvent("ui/tutorial/pavementfield", "PavementField", false, "tutorial_pavement");
            } else {
                yield return DefaultEvent();
            }
        }

        /// <summary>
        /// Once-only by event flag. The flag is set after the popup action completes, so a sequence
        /// stopped during the popup will show it again next time.
        /// </summary>
        public static IEnumerable<IAction> BossEnemy()
        {
            if (!GetEventFlag(EventFlags.Tutorial_BossEnemy)) {
                yield return TutorialEvent("ui/tutorial/bossenemy", "BossEnemy", false, "tutorial_boss");
                SetEventFlag(EventFlags.Tutorial_BossEnemy);
            } else {
                yield return DefaultEvent();
            }
        }

        public static IEnumerable<IAction> BogField()
        {
            int tryCount = GetLevelTryCountAllDifficulties(3, 2);
            if (tryCount == 1) {
                yield return TutorialEvent("ui/tutorial/bogfield", "BogField", false, "tutorial_bog");
            } else {
                yield return DefaultEvent();
            }
        }

        public static IEnumerable<IAction> WaterField()
        {
            int tryCount = GetLevelTryCountAllDifficulties(4, 3);
            if (tryCount == 1) {
                yield return TutorialEvent("ui/tutorial/waterfield", "WaterField", false, "tutorial_water");
            } else {
                yield return DefaultEvent();
            }
        }

        public static IEnumerable<IAction> MagmaField()
		{
            int tryCount = GetLevelTryCountAllDifficulties(5, 3);
            if (tryCount == 1) {
				yield return TutorialEvent("ui/tutorial/magmafield", "MagmaField", false, "tutorial_magma");
			} else {
                yield return DefaultEvent();
            }
		}

        public static IEnumerable<IAction> FrozenField()
        {
            int tryCount = GetLevelTryCountAllDifficulties(6, 3);
            if (tryCount == 1) {
                yield return TutorialEvent("ui/tutorial/frozenfield", "frozenField", false, "tutorial_frozen");
            } else {
                yield return DefaultEvent();
            }
        }

		/// <summary>
		/// Has no condition, so the popup shows every time the sequence runs.
		/// </summary>
		public static IEnumerable<IAction> ReverseStage()
		{
			yield return TutorialEvent("ui/tutorial/reversestage", "reverseStage", false, "tutorial_reverse");
		}

        /// <summary>
        /// Uses the current scene explicitly. Once the flag is set it yields nothing, with no fade
        /// fallback.
        /// </summary>
        public static IEnumerable<IAction> Tutorial_AP()
        {
            if (!GetEventFlag(EventFlags.Tutorial_AP)) {
                yield return TutorialEvent((SceneBase)Scene.Current, "ui/tutorial/stageselect", "StageSelect", false, "tutorial_stageselect");
                SetEventFlag(EventFlags.Tutorial_AP);
            }
        }

        /// <summary>
        /// Shown while the free gacha is not done and level 1-1 has a Normal clear. It sets no
        /// flag, so it repeats each time these conditions hold; the second guidance behaves the
        /// same way.
        /// </summary>
        public static IEnumerable<IAction> Tutorial_GuidanceGacha1()
        {
            if (!UserDataManager.Instance.BasicInfo.FreeGachaIsDone && 0 < GetLevelClearCount(1, 1)) {
                yield return MessageDialog.Open("guidance_gacha1");
            }
        }

        public static IEnumerable<IAction> Tutorial_GuidanceGacha2()
        {
            if (!UserDataManager.Instance.BasicInfo.FreeGachaIsDone && 0 < GetLevelClearCount(1, 1)) {
                yield return MessageDialog.Open("guidance_gacha2");
            }
        }

        /// <summary>
        /// Only reads Tutorial_Gacha. The fourth guidance sets that flag after its dialog, so
        /// running the third and then the fourth shows each once, and neither afterwards.
        /// </summary>
        public static IEnumerable<IAction> Tutorial_GuidanceGacha3()
        {
            if (!GetEventFlag(EventFlags.Tutorial_Gacha) && 0 < GetLevelClearCount(1, 1)) {
                yield return MessageDialog.Open("guidance_gacha3");
            }
        }

        public static IEnumerable<IAction> Tutorial_GuidanceGacha4()
        {
            if (!GetEventFlag(EventFlags.Tutorial_Gacha) && 0 < GetLevelClearCount(1, 1)) {
                yield return MessageDialog.Open("guidance_gacha4");
                SetEventFlag(EventFlags.Tutorial_Gacha);
            }
        }

		/// <summary>
		/// Shown unconditionally, as is the encyclopedia notice below.
		/// </summary>
		public static IEnumerable<IAction> Tutorial_ReleaseShop()
		{
            yield return MessageDialog.Open("release_shop");
		}

		public static IEnumerable<IAction> Tutorial_ReleaseEncyciopedia()
		{
            yield return MessageDialog.Open("release_encyciopedia");
		}

        /// <summary>
        /// Requires the free gacha done, a Normal clear of 1-1 and no Normal try of 1-2. The flag
        /// set after the dialog keeps it from showing again.
        /// </summary>
        public static IEnumerable<IAction> Tutorial_GuidanceStageOpen()
        {
            if (!GetEventFlag(EventFlags.Tutorial_StageOpen) && UserDataManager.Instance.BasicInfo.FreeGachaIsDone && 0 < GetLevelClearCount(1, 1) && GetLevelTryCount(1, 2) < 1) {
                yield return MessageDialog.Open("guidance_stageopen");
                SetEventFlag(EventFlags.Tutorial_StageOpen);
            }
        }

		/// <summary>
		/// Same conditions as the stage-open guidance, but guarded by its own flag.
		/// </summary>
		public static IEnumerable<IAction> Tutorial_GuidanceDifficlty()
		{
			if (!GetEventFlag(EventFlags.Tutorial_Difficlty) && UserDataManager.Instance.BasicInfo.FreeGachaIsDone && 0 < GetLevelClearCount(1, 1) && GetLevelTryCount(1, 2) < 1) {
				yield return MessageDialog.Open("guidance_difficulty");
				SetEventFlag(EventFlags.Tutorial_Difficlty);
			}
		}

        /// <summary>
        /// After the free gacha, shows the team edit tutorial once in the current scene, then sets
        /// its flag.
        /// </summary>
        public static IEnumerable<IAction> Tutorial_TeamEdit()
        {
            if (!GetEventFlag(EventFlags.Tutorial_TeamEdit) && UserDataManager.Instance.BasicInfo.FreeGachaIsDone) {
				yield return TutorialEvent((SceneBase)Scene.Current, "ui/tutorial/unitchange", "UnitChange", false, "tutorial_teamedit2");
                SetEventFlag(EventFlags.Tutorial_TeamEdit);
            }
        }

		public static List<string> GetTipsAssets()
		{
			var tips = tips_resource_array;

			// The int overload of Random.Range excludes its upper bound, so num runs from 0 to
			// TipsCount() - 1. Each row is equally likely.
			int num = UnityEngine.Random.Range(0, TipsCount());
			List<string> list = new List<string>();

			list.Add(tips[num, 0]);
			list.Add(tips[num, 1]);
			list.Add(tips[num, 2]);

			return list;
		}

		public static int TipsCount()
		{
			// Length of a two-dimensional array counts every element, so 17 rows × 3 columns gives
			// 51, and 51 / 3 = 17 tips.
			return tips_resource_array.Length / 3;
		}

		#endregion
	}
}
