/*
 * Builds the stage-selection list for one chapter and recolours it by difficulty. SetChapter grows
 * the button pool through AddItems when the chapter has more levels than the list has children. It
 * binds and labels each button with a level symbol, hides leftovers, stores currentChapter and
 * calls SetDifficulty. SetDifficulty uses saved clear records to decide which levels are open and
 * updates cost, colours, New badge and stars, then SetButtonState enables the difficulty toggles.
 * Toggle changes feed back into SetDifficulty and raise OnSelectedDifficulty; list clicks raise
 * OnSelectedListItem with the level symbol.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;
using Priratix;

namespace Forest
{
	/// <summary>
	/// ステージ選択UI, レベル表示UIのリストスクリプト
	/// </summary>
	public class LevelList : MonoBehaviour
	{
		/// <summary>
		/// リストの要素を選んだときに発行されるイベント
		/// </summary>
		/// <param name="levelSymbol">選んだ要素のレベルの名前</param>
		public event Action<string> OnSelectedListItem;

		/// <summary>
		/// 通常/ハード/ヘルボタンが選ばれたときに発行されるイベント
		/// </summary>
		/// <param name="difficulty">難易度</param>
		public event Action<Difficulty> OnSelectedDifficulty;

		[SerializeField]
		private UnityEngine.UI.Toggle normalButton;
		[SerializeField]
		private UnityEngine.UI.Toggle hardButton;
		[SerializeField]
		private UnityEngine.UI.Toggle hellButton;
		[SerializeField]
		private GameObject list;
		[SerializeField]
		private GameObjectCache cache;
		[SerializeField]
		private GameObject listButtonPrefab;
		/// <summary>
		/// Indexed by (int)Difficulty in Awake, so it needs an entry for each of Normal, Hard and
		/// Hell.
		/// </summary>
		[SerializeField]
		private Color[] outlineColorList = new Color[3];
		/// <summary>
		/// Built in Awake from outlineColorList; SetDifficulty looks up the outline colour for the
		/// chosen difficulty here.
		/// </summary>
		private Dictionary<Difficulty,Color> outLineColors;
		[SerializeField]
		private Color[] plateColorList = new Color[3];
		private Dictionary<Difficulty, Color> plateColors;

		/// <summary>
		/// リスト選択用のコールバックリスト
		/// </summary>
		private List<ButtonCallback<string>> callbacks = new List<ButtonCallback<string>>();

		/// <summary>
		/// リスト選択用のボタンリスト
		/// </summary>
		private List<Button> buttons = new List<Button>();
		/// <summary>
		/// 0 means no chapter has been set yet, and SetButtonState returns early in that case.
		/// </summary>
		private int currentChapter;

		public bool interactable
		{
			set
			{
				// Both accessors look up the CanvasGroup on this object on every call.
				var group = GetComponent<CanvasGroup>();
				group.interactable = value;
			}
			get
			{
				var group = GetComponent<CanvasGroup>();
				return group.interactable;
			}
		}

		/// <summary>
		/// ハビタットを設定，各プロパティも更新する
		/// </summary>
		/// <param name="chapterNumber">ハビタットの番号</param>
		/// <param name="difficulty">難易度</param>
		public void SetChapter(int chapterNumber, Difficulty difficulty)
		{
			var chapters = PropertyManager.Instance.ChapterPropertySheet;
			var property = chapters.Records[chapterNumber];
			var levelNum = property.levels.Count;
			// The pool only grows: 5 children and 8 levels adds 3 items; 8 children and 5 levels
			// adds nothing and the extra three are hidden below.
			if (list.transform.childCount < property.levels.Count)
			{
				AddItems(property.levels.Count - list.transform.childCount);
			}

			var titleText = transform.FindChild("title_plate/title").GetComponent<Text>();
			var message = MessageManager.Instance.Messages[property.messageLabel];

			// The title reads as the scenario number, a space, then the scenario title.
			string numberText = message.ScenarioNumber().Tokens.ToPlainText();
			string titleName = message.ScenarioTitle().Tokens.ToPlainText();
			titleText.text = numberText + " " + titleName;

			for (int i = 0; i < levelNum; ++i)
			{
				var stage = property.levels[i];
				buttons[i].gameObject.SetActive(true);
				// The callback's parameter is the level symbol, so clicking this button raises
				// OnSelectedListItem with that level.
				callbacks[i].Parameter = stage;
				var text = buttons[i].transform.FindChild("Text_TITLE").GetComponent<Text>();
				text.text = PropertyManager.Instance.QuestPropertySheet.Records[stage].name;
			}
			// Pooled buttons beyond this chapter's level count are hidden, not destroyed.
			for (int i = levelNum; i < buttons.Count; ++i)
			{
				buttons[i].gameObject.SetActive(false);
			}

			// Stored before SetDifficulty, which reads the chapter record through currentChapter.
			currentChapter = chapterNumber;

			// 難易度別で表示を変更
			SetDifficulty(difficulty);
		}

		/// <summary>
		/// ステージ選択UIの各ボタンに現在の情報を適用
		/// </summary>
		public void SetDifficulty(Difficulty difficulty)
		{
			var chapters = PropertyManager.Instance.ChapterPropertySheet;
			var property = chapters.Records[currentChapter];
			{
				var levelNum = property.levels.Count;
				for (int i = 0; i < levelNum; ++i)
				{
					bool open = false;
					var stage = property.levels[i];
					var level = PropertyManager.Instance.QuestPropertySheet.Records[stage];

					// 前レベルのプロパティで可視状態<オープン状態>を調べる
					if (difficulty == Difficulty.Normal)
					{
						// On Normal, a level with no OpenCondition is always open; otherwise the
						// level named by the condition must be cleared on Normal.
						if (level.OpenCondition != null)
						{
							open = IsCleaered(level.OpenCondition.symbol, Difficulty.Normal);
						}
						else
						{
							open = true;
						}
					}
					else
					{
						// For any other difficulty the same level must be cleared one step lower:
						// Hard needs a Normal clear, and Hell (or any non-Hard value) needs a Hard
						// clear.
						Difficulty d = difficulty == Difficulty.Hard ? Difficulty.Normal : Difficulty.Hard;
						open = IsCleaered(level.symbol, d);
					}

					// ボタン
					var button = buttons[i];
					button.interactable = open;

					// StarMask is a bitmask, with bits 0, 1 and 2 lighting star_01, star_02 and
					// star_03; a mask of 5 (binary 101) lights the first and third.
					int star = 0;
					if (UserDataManager.Instance.StageClearInfos.ContainsKey(stage))
					{
						var levelClearInfo = UserDataManager.Instance.StageClearInfos[stage].GetLevelClearInfo(difficulty);
						if (levelClearInfo != null)
						{
							star = levelClearInfo.StarMask;
						}
					}

					// 消費ジェム
					var costView = button.transform.FindChild("cost/number").GetComponent<NumericView>();
					var cost = PropertyManager.Instance.QuestPropertySheet.Records[property.levels[i]].Cost(difficulty);
					// The view reads the cost through a closure over the local value captured for
					// this button.
					costView.SetValue(() =>
					{
						return cost;
					});

					// タイトルテキスト
					UpdateColor<Text>(button.gameObject, "Text_TITLE", Color.white);
					UpdateEffectColor(button.gameObject, "Text_TITLE", outLineColors[difficulty]);

					// プレートカラー
					UpdateColor<Image>(button.gameObject, "plate_base_s", plateColors[difficulty]);

					// New表示
					var text = buttons[i].transform.FindChild("Text_New");
					// The New badge shows for an open level once the free gacha is done, and only
					// if there are no tries on this difficulty; a level missing from the clear
					// records counts as untried.
					if (UserDataManager.Instance.StageClearInfos.ContainsKey(stage))
					{
						var info = UserDataManager.Instance.StageClearInfos[stage];
						text.gameObject.SetActive(info.GetLevelClearInfo(difficulty).TryCount == 0 && open != false && UserDataManager.Instance.BasicInfo.FreeGachaIsDone);
					}
					else
					{
						text.gameObject.SetActive(open && UserDataManager.Instance.BasicInfo.FreeGachaIsDone);
					}

					
					// スターの状態
					button.transform.FindChild("star_01").GetComponent<SpriteSwitcher>().Set(((star & (1 << 0)) > 0) ? 1 : 0);
					// Each star image is hidden while its level is locked, whatever its sprite
					// state.
					button.transform.FindChild("star_01").GetComponent<Image>().enabled = open;
					button.transform.FindChild("star_02").GetComponent<SpriteSwitcher>().Set(((star & (1 << 1)) > 0) ? 1 : 0);
					button.transform.FindChild("star_02").GetComponent<Image>().enabled = open;
					button.transform.FindChild("star_03").GetComponent<SpriteSwitcher>().Set(((star & (1 << 2)) > 0) ? 1 : 0);
					button.transform.FindChild("star_03").GetComponent<Image>().enabled = open;
				}
			}
			// Toggles are refreshed after the list, enabled, for the difficulty just shown.
			SetButtonState(true, difficulty);
		}

		/// <summary>
		/// 難易度/レベルからレベルクリア情報を取得
		/// </summary>
		/// <param name="levelSymbol">レベルの名前</param>
		/// <param name="difficulty">難易度</param>
		/// <returns>レベルクリア情報</returns>
		LevelClearInfo GetLevelClearInfo(string levelSymbol, Difficulty difficulty)
		{
			// Stays null when the level has no clear record or the record is null.
			LevelClearInfo answer = null;

			if (UserDataManager.Instance.StageClearInfos.ContainsKey(levelSymbol))
			{
				var stageInfo = UserDataManager.Instance.StageClearInfos[levelSymbol];
				if (stageInfo != null)
				{
					answer = stageInfo.GetLevelClearInfo(difficulty);
				}
			}
			return answer;
		}
		/// <summary>
		/// 難易度/レベルからクリア状況を取得
		/// </summary>
		/// <param name="levelSymbol">レベルの名前</param>
		/// <param name="difficulty">難易度</param>
		/// <returns>クリア状況/trueでクリア</returns>
		bool IsCleaered(string levelSymbol, Difficulty difficulty)
		{
			LevelClearInfo info = GetLevelClearInfo(levelSymbol, difficulty);
			// A level counts as cleared only when its record exists and its ClearCount is above 0.
			return info != null && 0 < info.ClearCount;
		}

		/// <summary>
		/// リスト上の縁取り色を変更する
		/// </summary>
		/// <param name="root">リストの親に当たるゲームオブジェクト</param>
		/// <param name="name">縁取りの名前</param>
		/// <param name="color">色</param>
		void UpdateEffectColor(GameObject root, string name, Color color)
		{
			// GetComponentsInChildren<Shadow> also finds Outline components, which derive from
			// Shadow, so every outline under the named child gets the colour.
			var list = root.transform.FindChild(name).GetComponentsInChildren<Shadow>();
			foreach (var e in list)
			{
				e.effectColor = color;
			}
		}
		/// <summary>
		/// リスト上に好きな色を適用する
		/// </summary>
		/// <typeparam name="Type">適用をしたいゲームオブジェクトの型</typeparam>
		/// <param name="root">リストの親に当たるゲームオブジェクト</param>
		/// <param name="name">色を適用したいもの名前</param>
		/// <param name="color">色</param>
		void UpdateColor<Type>(GameObject root, string name, Color color) where Type : Graphic
		{
			// Applies to every Graphic of the given type on the named child and its descendants.
			var list = root.transform.FindChild(name).GetComponentsInChildren<Type>();
			foreach (var e in list)
			{
				e.color = color;
			}
		}

		/// <summary>
		/// 指定の数だけリスト要素を追加
		/// </summary>
		/// <param name="extendSize">リスト要素の拡張量</param>
		void AddItems(int extendSize)
		{
			for(int i = 0; i < extendSize; ++i)
			{
				var callback = new ButtonCallback<string>();
				callback.OnClicked += OnClicked;
				callbacks.Add(callback);

				// Instantiated through the cache under list; moving it to last sibling keeps the
				// on-screen order matching the index in buttons.
				var button = cache.Instantiate(Scene.Current,listButtonPrefab, list, true, "listButton").GetComponent<Button>();
				button.transform.SetAsLastSibling();
				button.onClick.AddListener(callback.Callback);

				buttons.Add(button);
			}
		}

		#region UI更新
		void OnClicked(string levelSymbol)
		{
			if (OnSelectedListItem != null)
			{
				OnSelectedListItem(levelSymbol);
			}
		}
		void OnSelected_Difficulty(bool onSelected, Difficulty difficulty)
		{
			// onValueChanged fires for toggles turning off as well, so only the toggle turning on
			// refreshes the list and raises the event.
			if (!onSelected)
			{
				return;
			}

			// The list is refreshed before listeners are told the new difficulty.
			SetDifficulty(difficulty);

			if (OnSelectedDifficulty != null)
			{
				OnSelectedDifficulty(difficulty);
			}
		}
		#endregion

		#region Unityの機能

		void Awake()
		{
			{
				var callback = new ToggleCallback<Difficulty> { Parameter = Difficulty.Normal };
				callback.OnClicked += OnSelected_Difficulty;
				normalButton.onValueChanged.AddListener(callback.Callback);

				callback = new ToggleCallback<Difficulty> { Parameter = Difficulty.Hard };
				callback.OnClicked += OnSelected_Difficulty;
				hardButton.onValueChanged.AddListener(callback.Callback);

				callback = new ToggleCallback<Difficulty> { Parameter = Difficulty.Hell };
				callback.OnClicked += OnSelected_Difficulty;
				hellButton.onValueChanged.AddListener(callback.Callback);
			}

			// Difficulty values are cast to indices into the serialized colour arrays, so each
			// cast value must be within those arrays.
			plateColors = new Dictionary<Difficulty, Color>();
			plateColors.Add(Difficulty.Normal, plateColorList[(int)Difficulty.Normal]);
			plateColors.Add(Difficulty.Hard, plateColorList[(int)Difficulty.Hard]);
			plateColors.Add(Difficulty.Hell, plateColorList[(int)Difficulty.Hell]);

			outLineColors = new Dictionary<Difficulty, Color>(3);
			//縁取り色を吸い上げ
			outLineColors.Add(Difficulty.Normal, outlineColorList[(int)Difficulty.Normal]);
			outLineColors.Add(Difficulty.Hard, outlineColorList[(int)Difficulty.Hard]);
			outLineColors.Add(Difficulty.Hell, outlineColorList[(int)Difficulty.Hell]);

			currentChapter = 0;
			// currentChapter is 0 here, so this call returns immediately and leaves the toggles as
			// set in the scene.
			SetButtonState(false, Difficulty.Normal);
		}

		public void SetButtonState(bool state, Difficulty difficulty)
		{
			//ゲーム起動時は何もしない
			if (currentChapter == 0)
			{
				return;
			}

			var dic = UserDataManager.Instance.StageClearInfos;
			//ハビタットのクリア数を調べる
			int habitatClearNum = dic.CountLevelCleared(currentChapter, Difficulty.Normal);
			int habitatHardClearNum = dic.CountLevelCleared(currentChapter, Difficulty.Hard);

			//難易度の更新
			normalButton.interactable = state;
			// Passing false disables all three toggles; otherwise Hard needs at least one Normal
			// clear in the chapter, and Hell at least one Hard clear.
			hardButton.interactable = (habitatClearNum <= 0) ? false : state;
			hellButton.interactable = (habitatHardClearNum <= 0) ? false : state;

			//選択を変える
			UnityEngine.UI.Toggle toggle = null;
			switch (difficulty)
			{
				case Difficulty.Normal: toggle = normalButton; break;
				case Difficulty.Hard: toggle = hardButton; break;
				case Difficulty.Hell: toggle = hellButton; break;
			}

			// If the requested difficulty's toggle is disabled, the selection falls back to
			// Normal; turning a toggle on raises onValueChanged, which runs OnSelected_Difficulty
			// and refreshes the list for that difficulty.
			if (toggle.interactable == false)
			{
				if (normalButton.isOn != true)
				{
					normalButton.isOn = true;
				}
			}
			else if (toggle.interactable == true)
			{
				if (toggle.isOn != true)
				{
					toggle.isOn = true;
				}
			}
		}

		#endregion
	}
}
