/*
 * Window that plays a scenario's opening text line by line through a ScenarioMessagePlayer and
 * closes when the player presses the button. Open prepares the player, line components, title and
 * button label, and starts the In animation. Update starts playback once the animator sits in
 * InWait. After Out reaches OutWait with playback done, Update drops the player and hides the
 * object. The button first skips the running text, then closes the window once playback has
 * finished.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

using Priratix;

namespace Forest
{
	/// <summary>
	/// シナリオ開始時に流れるメッセージのウィンドウ.
	/// </summary>
	public class ScenarioMessageWindow : MonoBehaviour, IAction
	{
		/// <summary>
		/// シナリオのメッセージが流れるパネルの親オブジェクト.
		/// </summary>
		[SerializeField]
		private GameObject messageRoot;
		
		/// <summary>
		/// Mode 切り替え用のアニメータ.
		/// </summary>
		[SerializeField]
		private Animator animator;
		
		/// <summary>
		/// シナリオのタイトルを表示する「テキスト」コンポーネント.
		/// </summary>
		[SerializeField]
		private Text titleTextComponent;
		
		/// <summary>
		/// ボタン.
		/// </summary>
		[SerializeField]
		private Button button;
		
		/// <summary>
		/// ボタンのテキスト.
		/// </summary>
		private Text buttonText;
		
		/// <summary>
		/// 各行に対応する「テキスト」コンポーネント.
		/// </summary>
		private List<Text> messageTextComponents;
		
		/// <summary>
		/// シナリオ本文を流すオブジェクト.
		/// </summary>
		private ScenarioMessagePlayer player;
		
		/// <summary>
		/// 入力待ちと表示されるテキスト.
		/// </summary>
		private string enterText;
		
		/// <summary>
		/// 動作が終了しているか.
		/// </summary>
		public bool IsFinished
		{
			get
			{
				var info = animator.GetCurrentAnimatorStateInfo(0);
				// This is also true when no player exists, as long as the animator is in OutWait.
				return (player == null || player.IsFinished)
						&& info.fullPathHash == Animator.StringToHash("Base Layer.OutWait");
			}
		}
		
		/// <summary>
		/// 指定したメッセージをもとに、ウィンドウを開きます.
		/// </summary>
		public void Open(string messageLabel)
		{
			var message = MessageManager.Instance.Messages[messageLabel];
			player = new ScenarioMessagePlayer(message);
			// The player's OnTextDisplayed switches the button label from the skip prompt to the
			// enter prompt.
			player.OnTextDisplayed += UpdateButtonText;
			
			var scenarioText = ScenarioMessagePlayer.ScenarioMessage(message);
			var numLines = scenarioText.Tokens.NumLines();
			int i = 0;
			float height = 0f;
			foreach(var displayer in messageTextComponents)
			{
				// Only the first numLines components stay active; with 3 lines and 5 components,
				// components 3 and 4 are hidden. Every component is cleared for the player to
				// fill.
				displayer.gameObject.SetActive(i < numLines);
				if(displayer.gameObject.activeSelf)
				{
					height += displayer.rectTransform.sizeDelta.y;
				}
				displayer.text = string.Empty;
				++i;
			}
			
			// タイトルを取得.
			var numberText = ScenarioMessagePlayer.ScenarioNumber(message);
			var titleText = ScenarioMessagePlayer.ScenarioTitle(message);
			titleTextComponent.text = numberText.Tokens.ToRichText() + " " +  titleText.Tokens.ToRichText();
			var rect = messageRoot.GetComponent<RectTransform>();
			// The message area is sized at 36 units per line, so 4 lines give a height of 144.
			rect.sizeDelta = new Vector2(rect.sizeDelta.x, numLines * 36);
			
			// ボタンのテキスト.
			buttonText.text = GetSkipText(message);
			enterText       = GetEnterText(message);
			
			// ウィンドウを表示.
			animator.Play("In");
			SoundManager.Instance.PlaySE("open");
		}
		
		/// <summary>
		/// 入力を促すメッセージを取得.
		/// </summary>
		private string GetEnterText(Message message)
		{
			// Texts[3] holds both prompts: page 0 is the skip label and page 1 is the enter label.
			var text = message.Texts[3];
			return text.Tokens.GetPage(1).ToPlainText();
		}
		
		/// <summary>
		/// スキップを促すメッセージを取得.
		/// </summary>
		private string GetSkipText(Message message)
		{
			var text = message.Texts[3];
			return text.Tokens.GetPage(0).ToPlainText();
		}
		
		/// <summary>
		/// アニメーションの状態に応じて再生と終了を行います.
		/// </summary>
		void Update()
		{
			if(player == null)
			{
				return;
			}
			var info = animator.GetCurrentAnimatorStateInfo(0);
			var inWaitPath = Animator.StringToHash("Base Layer.InWait");
			var outWaitPath = Animator.StringToHash("Base Layer.OutWait");
			if(info.fullPathHash == inWaitPath)
			{
				// Playback starts only once. The isPlaying and IsFinished check keeps later frames
				// in InWait from restarting it.
				if(!player.isPlaying && !player.IsFinished)
				{
					player.Play(messageTextComponents);
				}
			}
			if(info.fullPathHash == outWaitPath)
			{
				if(player.IsFinished)
				{
					// Clearing the player makes Update and OnClicked do nothing until the next
					// Open.
					player = null;
					gameObject.SetActive(false);
				}
			}
		}
		
		/// <summary>
		/// 初期化します.
		/// </summary>
		void Awake()
		{
			messageTextComponents = new List<Text>();
			foreach(Transform messageObject in messageRoot.transform)
			{
				// Line components are first gathered from the direct children of messageRoot, then
				// GetComponentsInChildren writes into the same list.
				var c = messageObject.GetComponent<Text>();
				messageTextComponents.Add(c);
			}
			messageRoot.GetComponentsInChildren<Text>(messageTextComponents);
			{
				var action = new UnityEngine.Events.UnityAction(OnClicked);
				button.onClick.AddListener(action);
				buttonText = button.GetComponentInChildren<Text>();
			}
		}
		
		/// <summary>
		/// テキストが表示された際に、テキストを変更します.
		/// </summary>
		void UpdateButtonText()
		{
			buttonText.text = enterText;
		}
		
		/// <summary>
		/// ボタンを押した際.
		/// </summary>
		void OnClicked()
		{
			if(player == null)
			{
				return;
			}
			// Presses are ignored before playback starts. During playback they skip the text, and
			// afterwards they close the window.
			if(player.isPlaying)
			{
				Skip();
				SoundManager.Instance.PlaySE("enter");
			}
			else if(player.IsFinished)
			{
				Close();
				SoundManager.Instance.PlaySE("enter");
			}
		}
		
		/// <summary>
		/// スキップをします.
		/// </summary>
		private void Skip()
		{
			player.Skip();
		}
		
		/// <summary>
		/// 画面を閉じます.
		/// </summary>
		private void Close()
		{
			animator.Play("Out");
			SoundManager.Instance.PlaySE("close");
		}
	}
}
