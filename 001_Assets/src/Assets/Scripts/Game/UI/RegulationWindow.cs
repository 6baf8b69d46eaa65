/*
 * Terms window shown at game start, which completes as an IAction once the player dismisses it.
 * Setup preloads four sound effects. Open fills the text from the regulation message, plays the In
 * animation and scrolls to the top. The button is accepted only in the InWait state and triggers
 * Out. IsFinished needs both the click flag and the OutWait state, and Update then hides the
 * object.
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
	/// ゲーム開始時の規約ウィンドウ.
	/// </summary>
	public class RegulationWindow : MonoBehaviour, IAction
	{
		/// <summary>
		/// Awake でボタン押下時のイベントハンドラを登録.
		/// </summary>
		void Awake()
		{
			// The window starts hidden; only inner_Open activates it.
			gameObject.SetActive(false);
			button.onClick.AddListener(OnClicked);
		}
		
		/// <summary>
		/// Updateで終了チェック
		/// </summary>
		void Update()
		{
			if(IsFinished){
				gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// 表示の初期化を行います.
		/// </summary>
		/// <returns>初期化の <see cref="IAction"/>.</returns>
		public IAction Setup()
		{
			return new CoroutineProcessor(SetupProcess());
		}
		
		private IEnumerable<IAction> SetupProcess()
		{
			var owner = Scene.Current;
			
			var records = PropertyManager.Instance.SEPropertySheet.Records;
			// Each sound record is loaded for the current scene, one after another, in enter,
			// back, open, close order.
			yield return records[enterSE].LoadAssetWithAppend(owner);
			yield return records[cancelSE].LoadAssetWithAppend(owner);
			yield return records[openSE].LoadAssetWithAppend(owner);
			yield return records[closeSE].LoadAssetWithAppend(owner);
		}
		
		/// <summary>
		/// ウィンドウを開きます.
		/// </summary>
		/// <returns>ウィンドウを開く <see cref="IAction"/>.</returns>
		public IAction Open()
		{
			return new CoroutineProcessor(inner_Open());
		}
		
		/// <summary>
		/// メッセージを取り出します.
		/// </summary>
		/// <returns>The process.</returns>
		private IEnumerable<IAction> inner_Open()
		{
			var message = MessageManager.Instance.Messages["regulation"];
			// Texts[0] holds the body, read from page 1, and Texts[1] holds the button label, read
			// from page 0.
			var texts = message.Texts[0];
			// メッセージは二行目以降.
			var messageText = texts.Tokens.GetPage(1).ToRichText();
			var buttons = message.Texts[1];
			// ボタンの文字は１行だけ使う.
			var button1 = buttons.Tokens.GetPage(0).ToRichText();
			inner_Open(messageText, button1, (MessageAttributeSet)message.Attribute);
			// The scroll is reset only after two frames have passed since the text was set. In
			// ScrollRect's normalized position 1 is the top, and zero velocity stops any leftover
			// scrolling.
			yield return null;
			yield return null;
			scrollRect.verticalNormalizedPosition = 1f;
			scrollRect.velocity = new Vector2(0f, 0f);
		}
		
		/// <summary>
		/// 開く処理.
		/// </summary>
		/// <param name="message">メッセージ.</param>
		/// <param name="button_text">ボタンのテキスト.</param>
		/// <param name="attribute">属性設定.</param>
		private void inner_Open(string message, string button_text, MessageAttributeSet attribute)
		{
			// The text colour is looked up in the colour table by the message's defaultColor
			// attribute.
			var color = MessageManager.Instance.ColorTable.Records[attribute.defaultColor].value;
			messageText.text = message;
			messageText.color = color;
			button.interactable = true;
			buttonText.text = button_text;
			isFinished = false;
			// Moving the window to the last sibling draws it above its siblings in the UI.
			gameObject.transform.SetAsLastSibling();
			gameObject.SetActive(true);
			animator.enabled = true;
			animator.Play(Animator.StringToHash("In"));
			Priratix.SoundManager.Instance.PlaySE(openSE);
		}
		
		/// <summary>
		/// ボタンを押した際.
		/// </summary>
		void OnClicked()
		{
			if(isFinished)
			{
				return;
			}
			
			var hash = animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
			// Clicks during the In animation are ignored; a click counts only once the animator
			// has settled in InWait.
			if(hash == Animator.StringToHash("Base Layer.InWait"))
			{
				isFinished = true;
				animator.Play(Animator.StringToHash("Out"));
				Priratix.SoundManager.Instance.PlaySE(closeSE);
			}
		}
		
		/// <summary>
		/// 終了したか.
		/// </summary>
		public bool IsFinished
		{
			get
			{
				var hash = animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
				// The flag alone is not enough. IsFinished stays false until the Out animation
				// reaches OutWait, so the window remains visible while it closes.
				return hash == Animator.StringToHash("Base Layer.OutWait")
						 && isFinished;
			}
		}
		
		private bool isFinished = false;
		
		private const string enterSE = "enter";
		private const string cancelSE = "back";
		private const string openSE = "open";
		private const string closeSE = "close";
		
		/// <summary>
		/// 規約のメッセージを表示するテキスト.
		/// </summary>
		[SerializeField]
		private Text messageText;
		
		/// <summary>
		/// ボタン.
		/// 押された際に、 <see cref="animator"/> を使って非表示にします.
		/// </summary>
		[SerializeField]
		private Button button;
		
		/// <summary>
		/// ボタンのテキスト.
		/// </summary>
		[SerializeField]
		private Text buttonText;
		
		/// <summary>
		/// スクロール <see cref="messageText"/>.
		/// </summary>
		[SerializeField]
		private ScrollRect scrollRect;
		
		/// <summary>
		/// 各モードのアニメーションを持ったアニメータ.
		/// </summary>
		[SerializeField]
		private Animator animator;
	}
}
