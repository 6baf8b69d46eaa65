/*
 * Pause dialog that sets GameManager.IsPaused in Awake and clears it when the player either closes
 * it or confirms retiring. Back finishes at once with Back. Escape runs a confirmation dialog
 * coroutine and finishes with Escape only on Yes. The tweet button hides the menu while a
 * screenshot is captured, then posts. Escape and tweet share the action field, so a new one is
 * refused while the previous one is still running.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Priratix;

namespace Forest
{
	/// <summary>
	/// ポーズメニュー.
	/// </summary>
	public class PauseMenu : MonoBehaviour, IAction, IAction<PauseMenu.MenuResult>
	{
		/// <summary>
		/// 処理の結果.
		/// </summary>
		public enum MenuResult
		{
			None,   ///< 未終了
			Escape, ///< 「せんたいにもどる」を押した場合.
			Back,   ///< メニューを閉じる.
		}
		
		/// <summary>
		/// 終了しているか.
		/// </summary>
		public bool IsFinished { get { return isFinished; } }
		
		/// <summary>
		/// 終了している場合の動作の結果.
		/// </summary>
		public MenuResult Result { get { return result; } }
		
		/// <summary>
		/// Unity の <c>Awake</c> メソッドです.
		/// 
		/// ボタンへのコールバックに <see cref="OnBackSelected"/>, <see cref="OnEscapeSelected"/>
		/// をセットします.
		/// </summary>
		void Awake()
		{
			// バックボタンにリスナを登録.
			backButton = transform.FindChild("window/button_back").GetComponent<Button>();
			backButton.onClick.AddListener(OnBackSelected);
			backButton.enabled = true;
			
			// せんたいにもどるボタンにリスナを登録.
			escapeButton = transform.FindChild("window/button_escape").GetComponent<Button>();
			escapeButton.onClick.AddListener(OnEscapeSelected);
			escapeButton.enabled = true;
			
			GameManager.Instance.IsPaused = true;
		}
		
		void Update()
		{
			// The tweet button is looked up on the first Update where tweetButton is null, and its
			// listener is added only then.
			if(tweetButton == null){
				var tweet = gameObject.GetComponentInChildren<TweetButton>();
				tweetButton = tweet.GetComponent<Button>();
				tweetButton.onClick.AddListener(OnTweet);
				tweetButton.enabled = true;
			}
		}
		
		/// <summary>
		/// 「戻る」ボタンを押した際.
		/// </summary>
		void OnBackSelected()
		{
			// Once finished, further presses are ignored, so the result cannot be overwritten.
			if(isFinished)
			{
				return;
			}
			
			SoundManager.Instance.PlaySE("enter");
			isFinished = true;
			result = MenuResult.Back;
			backButton.enabled = false;
			escapeButton.enabled = false;
			GameManager.Instance.IsPaused = false;
		}
		
		/// <summary>
		/// 「せんたいにもどる」ボタンを押した際.
		/// </summary>
		void OnEscapeSelected()
		{
			// Unlike back, this does not check isFinished. It only refuses to start while an
			// earlier escape or tweet coroutine is still running.
			if(action != null && !action.IsFinished)
			{
				return;
			}
			
			SoundManager.Instance.PlaySE("enter");
			
			action = new CoroutineProcessor(EscapeProcess());
		}
		
		/// <summary>
		/// 逃走時の処理.
		/// </summary>
		private IEnumerable<IAction> EscapeProcess()
		{
			var dialog = MessageDialog.Open("confirm_retire");
			// One frame passes after opening before the dialog's window child is looked up and
			// moved.
			yield return null;
			var window = dialog.transform.FindChild("window");
			var prePos = window.transform.localPosition;
			var pos = window.transform.localPosition;
			// The window sits at local y 44 while the dialog is open, and it is restored to its
			// former position after the dialog closes, whatever the answer.
			pos.y = 44f;
			window.transform.localPosition = pos;
			yield return dialog;
			window.transform.localPosition = prePos;
			// Any answer other than Yes leaves the menu open and unfinished.
			if(dialog.Result == MessageDialog.ResultType.Yes)
			{
				isFinished = true;
				result = MenuResult.Escape;
				backButton.enabled = false;
				escapeButton.enabled = false;
				GameManager.Instance.IsPaused = false;
			}
		}
		
		/// <summary>
		/// ツイートを押した場合の処理(親は非表示にする必要があるため、専用メソッドを作成してある)
		/// </summary>
		void OnTweet()
		{
			if(action != null && !action.IsFinished)
			{
				return;
			}
			
			action = new CoroutineProcessor(TweetProcess());
		}
		
		/// <summary>
		/// ツイートの場合の処理.(コルーチン)
		/// </summary>
		private IEnumerable<IAction> TweetProcess()
		{
			//一時的に親を非表示にする
			gameObject.SetActive(false);
			// The menu is hidden before the capture starts, so it is absent from the screenshot.
			// It is shown again only after the capture flag turns true.
			TwitterManager.instance.CaptureScreenShot();
			yield return new Until(() => TwitterManager.instance.IsFinishedCaptureScreen);
			
			gameObject.SetActive(true);
			
			//ツイートボタンを取得
			var button = gameObject.GetComponentInChildren<TweetButton>();
			// The post text comes from the TweetButton's own GetText.
			var dispText = button.GetText();
			TwitterManager.instance.PostWithAuthCheck(dispText);
		}
		
		/// <summary>
		/// 終了しているか.
		/// </summary>
		private bool isFinished;
		
		/// <summary>
		/// 結果.
		/// </summary>
		private MenuResult result;
		
		/// <summary>
		/// 「戻る」ボタン.
		/// </summary>
		private Button backButton;
		
		/// <summary>
		/// 「せんたいにもどる」ボタン.
		/// </summary>
		private Button escapeButton;
		
		/// <summary>
		/// ツイートボタン.
		/// </summary>
		private Button tweetButton;
		
		/// <summary>
		/// この画面で実行するコルーチン.
		/// </summary>
		private IAction action;
	}
}
