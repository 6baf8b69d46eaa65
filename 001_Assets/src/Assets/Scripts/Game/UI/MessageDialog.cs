using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Priratix;
using Text = UnityEngine.UI.Text;

namespace Forest
{
	/// <summary>
	/// メッセージダイアログ.
	/// メッセージの Texts[0] の 1 ページ目が本文 (マクロ [i] に値が入る), Texts[1] の各ページがボタンの文字.
	/// 結果は押されたボタンの番号.
	/// シーンに置かれたもの (GlobalView のビューの中).
	/// </summary>
	public class MessageDialog : MonoBehaviour, IAction, IAction<int>
	{
		/// <summary>
		/// 結果 (ボタンの番号) の意味. はい/いいえ のダイアログはこの順にボタンを並べる.
		/// </summary>
		public static class ResultType
		{
			public const int Yes = 0;
			public const int No = 1;
		}

		private const string openSE = "open";
		private const string closeSE = "close";
		private const string enterSE = "enter";

		[SerializeField]
		private Text body;

		[SerializeField]
		private List<Button> buttons;

		[SerializeField]
		private List<Text> captions;

		/// <summary>チュートリアル画像を置く場所.</summary>
		[SerializeField]
		private Transform imageRoot;

		/// <summary>表示中のチュートリアル画像.</summary>
		private GameObject image;

		/// <summary>SE を登録済みかどうか.</summary>
		private bool isSetup;

		/// <summary>
		/// インスタンスを取得する.
		/// </summary>
		public static MessageDialog Instance { get; private set; }

		/// <summary>
		/// ボタンが押されて閉じたかどうか.
		/// </summary>
		public bool IsFinished { get; private set; }

		/// <summary>
		/// 押されたボタンの番号.
		/// </summary>
		public int Result { get; private set; }

		/// <summary>
		/// ダイアログの SE を登録する. 登録するまでは音を鳴らさない.
		/// </summary>
		public IAction Setup()
		{
			return new CoroutineProcessor(SetupProcess(), null, true);
		}

		private IEnumerable<IAction> SetupProcess()
		{
			var owner = Scene.Current;
			var records = PropertyManager.Instance.SEPropertySheet.Records;
			yield return records[openSE].LoadAssetWithAppend(owner);
			yield return records[closeSE].LoadAssetWithAppend(owner);
			yield return records[enterSE].LoadAssetWithAppend(owner);
			isSetup = true;
		}

		/// <summary>
		/// メッセージを表示する.
		/// </summary>
		/// <param name="label">メッセージのラベル.</param>
		/// <param name="values">本文のマクロに入れる値.</param>
		public static MessageDialog Open(string label, params string[] values)
		{
			var message = MessageManager.Instance.Messages[label];
			var captionTokens = message.Texts[1].Tokens;
			var texts = new List<string>();
			for (int i = 0; i < captionTokens.NumPages(); ++i)
			{
				texts.Add(captionTokens.GetPage(i).ToRichText());
			}
			var dialog = Instance;
			dialog.Show(message.Texts[0].Tokens.GetPage(0).ToRichText(values), texts);
			var attribute = message.Attribute as MessageAttributeSet;
			if (attribute != null && !string.IsNullOrEmpty(attribute.defaultColor))
			{
				dialog.body.color = MessageManager.Instance.ColorTable.Records[attribute.defaultColor].value;
			}
			return dialog;
		}

		/// <summary>
		/// メッセージシートを使わずに, 文とボタン 1 つを表示する.
		/// </summary>
		public static IAction OpenRawMessage(string rawMessage, string buttonCaption)
		{
			var dialog = Instance;
			dialog.Show(rawMessage, new List<string> { buttonCaption });
			return dialog;
		}

		/// <summary>
		/// チュートリアル画像付きでメッセージを表示する. 画像は閉じるときに破棄する.
		/// </summary>
		public static IAction OpenTutorial(string label, GameObject image, string[] values)
		{
			var dialog = Open(label, values);
			if (image != null)
			{
				dialog.image = image;
				image.transform.SetParent(dialog.imageRoot, false);
				image.SetActive(true);
			}
			return dialog;
		}

		private void Show(string text, List<string> buttonTexts)
		{
			body.text = text;
			body.color = Color.white;
			for (int i = 0; i < buttons.Count; ++i)
			{
				buttons[i].gameObject.SetActive(i < buttonTexts.Count);
				captions[i].text = i < buttonTexts.Count ? buttonTexts[i] : string.Empty;
			}
			Result = -1;
			IsFinished = false;
			transform.SetAsLastSibling();
			gameObject.SetActive(true);
			if (isSetup)
			{
				SoundManager.Instance.PlaySE(openSE);
			}
		}

		private void OnClicked(int index)
		{
			if (IsFinished)
			{
				return;
			}
			Result = index;
			IsFinished = true;
			if (image != null)
			{
				Destroy(image);
				image = null;
			}
			gameObject.SetActive(false);
			if (isSetup)
			{
				SoundManager.Instance.PlaySE(index == ResultType.Yes ? enterSE : closeSE);
			}
		}

		void Awake()
		{
			Instance = this;
			for (int i = 0; i < buttons.Count; ++i)
			{
				var callback = new ButtonCallback<int>() { Parameter = i };
				callback.OnClicked += OnClicked;
				buttons[i].onClick.AddListener(callback.Callback);
			}
			IsFinished = true;
			gameObject.SetActive(false);
		}
	}
}
