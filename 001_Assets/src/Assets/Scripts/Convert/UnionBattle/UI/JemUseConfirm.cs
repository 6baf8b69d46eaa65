/*
 * Shows a two-button confirmation dialog whose texts come from the message table, and exposes the
 * choice through Result and IsFinished for a caller to poll. Setup loads the four sound effects
 * before use. Open fills the texts, resets Result and plays the In animation. A click is accepted
 * only once the animator has reached InWait, which then plays Out. Update hides the object once
 * Out reaches OutWait with a result set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;
using Priratix;

namespace Forest
{
	/// <summary>
	/// ジェム使用確認用UI
	/// </summary>
	public class JemUseConfirm : MonoBehaviour, IAction, IAction<JemUseConfirm.State>
	{
		/// <summary>
		/// Keys into the SE property sheet; Setup loads these four, and the dialog plays them on
		/// open, close and each button press.
		/// </summary>
		private const string enterSE = "enter";
		private const string cancelSE = "back";
		private const string openSE = "open";
		private const string closeSE = "close";

		[SerializeField]
		private Text messageText;

		[SerializeField]
		private List<Button> buttons;

		[SerializeField]
		private Animator animator;

		/// <summary>
		/// Result stays None while the dialog waits; Cancel and Ok are set only by an accepted
		/// click.
		/// </summary>
		public enum State
		{
			None,
			Cancel,
			Ok,
		}

		public State Result { get; private set; }

		// 結果が決まり、終了アニメーションが終了していればtrue
		public bool IsFinished
		{
			get
			{
				// 結果未決定中は常にfalse
				AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
				return Result != State.None && state.fullPathHash == Animator.StringToHash("Base Layer.OutWait");
			}
		}

		/// <summary>
		/// 初期化に使用するアクション
		/// </summary>
		public IAction Setup()
		{
			// Wraps the load sequence so a caller can run it as one action; each SE load is
			// yielded in turn, enter, back, open, close.
			return new CoroutineProcessor(SetupProcess(), null, true);
		}

		IEnumerable<IAction> SetupProcess()
		{
			var owner = Scene.Current;
			var records = PropertyManager.Instance.SEPropertySheet.Records;
			yield return records[enterSE].LoadAssetWithAppend(owner);
			yield return records[cancelSE].LoadAssetWithAppend(owner);
			yield return records[openSE].LoadAssetWithAppend(owner);
			yield return records[closeSE].LoadAssetWithAppend(owner);
		}

		/// <summary>
		/// ジェム使用確認UIを表示する
		/// </summary>
		public void Open(string messageLabel, params string[] values)
		{
			var message = MessageManager.Instance.Messages[messageLabel];

			var texts0 = message.Texts[0];
			string mainText = texts0.Tokens.GetPage(0).ToRichText(values);

			var texts1 = message.Texts[1];
			// The page count is clamped, so 0 or 1 pages gives 1 and only the first label is read,
			// while 3 or more gives 2 and the extra pages are ignored.
			int buttonTextNum = Utility.Clamp(texts1.Tokens.NumPages(), 1, 2);
			string okButtonText = texts1.Tokens.GetPage(0).ToRichText();
			// With a single page the second button's label is set to null.
			string cancelButtonText = buttonTextNum <= 1 ? null : texts1.Tokens.GetPage(1).ToRichText();
	
			Open(mainText, okButtonText, cancelButtonText, (MessageAttributeSet)message.Attribute);
		}

		/// <summary>
		/// ジェム使用確認UIを表示する
		/// </summary>
		private void Open(string message, string button1_text, string button2_text, MessageAttributeSet attribute)
		{
			Color fontColor = MessageManager.Instance.ColorTable.Records[attribute.defaultColor].value;
			messageText.text = message;
			messageText.color = fontColor;

			// The two buttons keep their label at different child paths, "text" and "layout/text".
			Text buttonText1 = buttons[0].transform.Find("text").GetComponent<Text>();
			buttonText1.text = button1_text;
			buttonText1 = buttons[1].transform.Find("layout/text").GetComponent<Text>();
			buttonText1.text = button2_text;

			// Reset before showing, so IsFinished stays false and OnClicked accepts a click for
			// this new showing.
			Result = State.None;

			// ジェムカウントUIとの兼ね合いで，スクリプト有効はアクティブにしてからに
			gameObject.transform.SetAsLastSibling();
			gameObject.SetActive(true);

			animator.enabled = true;
			animator.Play(Animator.StringToHash("In"));

			SoundManager.Instance.PlaySE(openSE);
		}

		private void Awake ()
		{
			{
				// buttons[0] reports Cancel and buttons[1] reports Ok, each through its own
				// callback object.
				var callback = new ButtonCallback<State>() { Parameter = State.Cancel };
				callback.OnClicked += OnClicked;
				buttons[0].onClick.AddListener(callback.Callback);
			}
			{
				var callback = new ButtonCallback<State>() { Parameter = State.Ok };
				callback.OnClicked += OnClicked;
				buttons[1].onClick.AddListener(callback.Callback);
			}

			// Starts hidden; only Open shows it.
			gameObject.SetActive(false);
		}

		private void Update ()
		{
			var layout = messageText.transform.parent.GetComponent<LayoutElement>();
			// Runs every frame, so the parent layout keeps following the message height after the
			// text changes.
			layout.preferredHeight = messageText.preferredHeight + 40f; // テキスト文高+上下余白の大きさ

			if (IsFinished)
			{
				// Result stays readable after the object is hidden here.
				gameObject.SetActive(false);
			}
		}

		private void OnClicked(State result)
		{
			// 終了处理中は受け付けない
			if (Result != State.None)
			{
				return;
			}

			switch (result)
			{
			case State.Cancel:
				SoundManager.Instance.PlaySE(cancelSE);
				break;
			case State.Ok:
				SoundManager.Instance.PlaySE(enterSE);
				break;
			}

			// アニメーションが終了していた場合は結果受取り状態になる
			AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
			// A click during the In animation plays its sound but is dropped, leaving Result None,
			// so the user has to click again.
			if (state.fullPathHash == Animator.StringToHash("Base Layer.InWait"))
			{
				Result = result;
				animator.Play(Animator.StringToHash("Out"));
				SoundManager.Instance.PlaySE(closeSE);
			}
		}
	}
}
