/*
 * Shows a confirmation window for one level at one difficulty, with its cost, introduction, stars
 * and three reward tiles, and reports Ok or Cancel through Result. Open is an iterator, so nothing
 * is shown until a caller enumerates it, and it may pause to load a unit preview model before
 * starting the In animation. A button press sets Result, disables both buttons and plays Out.
 * Update hides the object once the animator reaches OutWait with a result set.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;
using Priratix;

namespace Forest
{
	/// <summary>
	/// レベル選択用確認コンポーネント。
	/// </summary>
	public class LevelSelectConfirm : MonoBehaviour, IAction, IAction<LevelSelectConfirm.MenuResult>
	{
		/// <summary>
		/// Stays None while the window is open; only the OK and Cancel handlers set it.
		/// </summary>
		public enum MenuResult
		{
			None,
			Ok,
			Cancel,
		}

		/// <summary>
		/// 各ボタン
		/// </summary>
		private Button okButton;
		private Button cancelButton;

		/// <summary>
		/// ウインドウそのもののUIアニメーター
		/// </summary>
		private Animator windowAnimator;

		/// <summary>
		/// 難易度別のプレートとステージ名テキスト
		/// </summary>
		private Dictionary<Difficulty, Tuple<GameObject, Text>> difficultyObjects;

		/// <summary>
		/// 消費ジェム。
		/// </summary>
		[SerializeField]
		private NumericView costView;

		/// <summary>
		/// スター。
		/// </summary>
		[SerializeField]
		private List<SpriteSwitcher> starSprites;

		/// <summary>
		/// 難易度別のプレート。
		/// </summary>
		[SerializeField]
		private List<GameObject> difficultyPlates;

		/// <summary>
		/// 説明文。
		/// </summary>
		[SerializeField]
		private Text introduction;

		/// <summary>
		/// 報酬獲得タイル用。
		/// </summary>
		[SerializeField]
		private List<PrefabReference> tresurePrefabReference;

		/// <summary>
		/// 処理完了関係なく終了状態か。
		/// </summary>
		public bool IsFinished
		{
			get
			{
				AnimatorStateInfo state = windowAnimator.GetCurrentAnimatorStateInfo(0);
				// True only after a button set Result and the animator has reached OutWait.
				return Result != MenuResult.None && state.fullPathHash == Animator.StringToHash("Base Layer.OutWait");
			}
		}

		/// <summary>
		/// 処理結果受け取り用。
		/// </summary>
		public MenuResult Result { get; private set; }

		/// <summary>
		/// 表示を行う。
		/// </summary>
		public IEnumerable<IAction> Open(int chapter, string level, Difficulty difficulty)
		{
			// 値の初期化
			Result = MenuResult.None;
			// アクティブ化
			gameObject.transform.SetAsLastSibling();
			gameObject.SetActive(true);
			// Buttons are enabled again because the previous OK or Cancel press disabled them.
			SetButtonState(true);
			// 各要素を表示設定
			var q = PropertyManager.Instance.QuestPropertySheet.Records[level];
			var cost = q.Cost(difficulty);
			costView.SetValue(() =>
							  {
								  return cost;
							  });
			introduction.text = q.introduction;
			// Only the chosen difficulty's plate receives the level name, and it is the only plate
			// left active.
			difficultyObjects[difficulty].Item2.text = q.name;
			foreach (var item in difficultyObjects)
			{
				item.Value.Item1.SetActive(item.Key == difficulty);
			}
			// スター
			int star = 0;
			if (UserDataManager.Instance.StageClearInfos.ContainsKey(q.symbol))
			{
				var stageInfo = UserDataManager.Instance.StageClearInfos[q.symbol];
				// The star mask is read for the chosen difficulty; a level with no clear record
				// keeps 0 and shows no stars.
				star = stageInfo.GetLevelClearInfo(difficulty).StarMask;
			}
			// Bit n of the mask sets starSprites[n]; a mask of 3 (binary 011) lights the first
			// two.
			starSprites[(int)Difficulty.Normal].Set(((star & (1 << (int)Difficulty.Normal)) > 0) ? 1 : 0);
			starSprites[(int)Difficulty.Hard].Set(((star & (1 << (int)Difficulty.Hard)) > 0) ? 1 : 0);
			starSprites[(int)Difficulty.Hell].Set(((star & (1 << (int)Difficulty.Hell)) > 0) ? 1 : 0);
			// ジェム
			for (int i = 0; i < 3; ++i)
			{
				// Tile i shows q.jems[i] and counts as acquired when star bit i is set, so each
				// reward follows one star.
				var prefab = tresurePrefabReference[i];
				var behavior = (TreasureResultNew)prefab.GetSpecializationComponent();
				var layout = prefab.GetComponent<LayoutElement>();
				behavior.StarView = false;
				behavior.JemCount = q.jems[i];
				behavior.IsAcquired = (star & (1 << i)) != 0;
				// ユニット獲得情報
				var isUnitGetting = i == (int)Difficulty.Hell && q.Treasure != null;
				// The unit view appears only on the Hell-index tile, and only when the level has a
				// Treasure.
				behavior.UnitGettingView.SetActive(isUnitGetting);
				if (i == (int)Difficulty.Hell)
				{
					// The Hell-index tile's caption comes from the third text of the message keyed
					// by the level symbol; the other tiles keep whatever caption they already had.
					var text = MessageManager.Instance.Messages[q.symbol].Texts[2];
					behavior.Caption = text.Tokens.ToPlainText();
				}
				if (isUnitGetting)
				{
					// ソケットユニットを取得.
					var unitLoaderAction = Scene.Current.LoadAsset<GameObject>("units", q.Treasure.previewModel);
					// The iterator pauses here until the caller has run the load, and only then
					// reads its Result.
					yield return unitLoaderAction;
					var previewModel = unitLoaderAction.Result;
					// 表示を更新.
					behavior.UnitMeshFilter.sharedMesh = previewModel.GetComponent<MeshFilter>().sharedMesh;
					var colorComponent = behavior.UnitColor;
					// An acquired unit is tinted grey, one not yet acquired is white.
					colorComponent.Color = behavior.IsAcquired ? Color.gray : Color.white;
				}
				// レイアウトを変更するかどうか
				var lineNumber = StringUtility.CountLines(behavior.Caption);
				// Height is 135 for a unit tile, otherwise 95 for a caption of two or more lines
				// and 80 for one line.
				var valiableHeight = lineNumber >= 2 ? 95 : 80;
				layout.preferredHeight = isUnitGetting ? 135 : valiableHeight;
			}

			// The In animation and sound start only after every tile, including any model load, is
			// done.
			windowAnimator.Play("In");
			SoundManager.Instance.PlaySE("open");
		}

		/// <summary>
		/// 閉じる。
		/// </summary>
		public void Close()
		{
			windowAnimator.Play("Out");
			SoundManager.Instance.PlaySE("close");
		}

		/// <summary>
		/// 毎フレーム処理。
		/// </summary>
		void Update()
		{
			if (IsFinished)
			{
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// リザルトをリセット
		/// </summary>
		private void ResetResult()
		{
			Result = MenuResult.None;
			SetButtonState(true);
		}

		#region Unityの機能

		/// <summary>
		/// インスタンスが作成されたときにコールされるUnity関数。
		/// </summary>
		void Awake()
		{
			okButton = transform.FindChild("window/button_ok").GetComponent<Button>();
			cancelButton = transform.FindChild("window/button_cancel").GetComponent<Button>();
			// The buttons are found by fixed child paths under window.
			okButton.onClick.AddListener(OnSelectedOK);
			cancelButton.onClick.AddListener(OnSelectedCancel);

			Difficulty[] diffArray = new Difficulty[] { Difficulty.Normal, Difficulty.Hard, Difficulty.Hell };
			int num = 0;
			difficultyObjects = new Dictionary<Difficulty, Tuple<GameObject, Text>>(3);
			foreach (var item in difficultyPlates)
			{
				Text text = item.transform.FindChild("txt_stagename").GetComponent<Text>();
				var dicValue = new Tuple<GameObject, Text>(item, text);
				// A fourth plate would have no entry in diffArray, so the list must hold at most
				// three plates.
				difficultyObjects.Add(diffArray[num], dicValue);
				num++;
			}

			windowAnimator = transform.FindChild("window").GetComponent<Animator>();
			Result = MenuResult.None;
			SetButtonState(true);

			// Starts hidden; Open is what shows it.
			gameObject.SetActive(false);
		}

		/// <summary>
		/// OKボタンを押したときの処理。
		/// </summary>
		private void OnSelectedOK()
		{
			Result = MenuResult.Ok;
			// Disabling the buttons stops a second press from overwriting Result while Out plays.
			SetButtonState(false);
			SoundManager.Instance.PlaySE("enter");
			Close();
		}

		/// <summary>
		/// Cancelボタンを押したときの処理。
		/// </summary>
		private void OnSelectedCancel()
		{
			Result = MenuResult.Cancel;
			SetButtonState(false);
			SoundManager.Instance.PlaySE("back");
			Close();
		}

		/// <summary>
		/// ボタンの有効/無効を設定する。
		/// </summary>
		void SetButtonState(bool state)
		{
			// Sets the Button components' enabled flag, which stops them reacting to clicks,
			// rather than their interactable state.
			okButton.enabled = state;
			cancelButton.enabled = state;
		}

		#endregion
	}
}
