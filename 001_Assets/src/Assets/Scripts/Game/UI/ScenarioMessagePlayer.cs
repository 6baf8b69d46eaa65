using System;
using System.Collections.Generic;
using System.Linq;
using Priratix;
using UnityEngine;
using Text = UnityEngine.UI.Text;

namespace Forest
{
	/// <summary>
	/// シナリオメッセージ (Texts[0] 番号, [1] タイトル, [2] 本文, [3] ボタン) の本文を, 1 行ずつ UI テキストに流す.
	/// 属性 (<see cref="ScenarioMessageAttributeSet"/>) の timerWait 秒待ってから, 1 文字 speed 秒で表示する.
	/// </summary>
	public class ScenarioMessagePlayer : ITask
	{
		private Message message;
		private List<Text> displayers;
		private float timer;
		private bool isSkipped;
		private bool isFinished;

		public ScenarioMessagePlayer(Message message)
		{
			this.message = message;
		}

		/// <summary>
		/// 本文を全て表示したときに呼ばれる.
		/// </summary>
		public event Action OnTextDisplayed;

		/// <summary>
		/// 表示中かどうか.
		/// </summary>
		public bool isPlaying
		{
			get { return displayers != null && !isFinished; }
		}

		/// <summary>
		/// 本文を全て表示し終えたかどうか.
		/// </summary>
		public bool IsFinished
		{
			get { return isFinished; }
		}

		/// <summary>
		/// 本文.
		/// </summary>
		public static Priratix.Text ScenarioMessage(Message message)
		{
			return message.Texts[2];
		}

		public static Priratix.Text ScenarioNumber(Message message)
		{
			return message.ScenarioNumber();
		}

		public static Priratix.Text ScenarioTitle(Message message)
		{
			return message.ScenarioTitle();
		}

		/// <summary>
		/// 本文の表示を始める. 本文の i 行目は i 番目のテキストに表示する.
		/// </summary>
		public void Play(List<Text> displayers)
		{
			this.displayers = displayers;
			timer = 0f;
			CoroutineProcessor.AppendTaskToCurrent(this);
		}

		/// <summary>
		/// 残りを一度に表示する.
		/// </summary>
		public void Skip()
		{
			isSkipped = true;
		}

		void ITask.Update()
		{
			if (!isPlaying) {
				return;
			}
			var attr = (ScenarioMessageAttributeSet)message.Attribute;
			timer += Time.deltaTime;
			var shown = isSkipped ? int.MaxValue : (attr.speed > 0f ? (int)((timer - attr.timerWait) / attr.speed) : int.MaxValue);
			var tokens = ScenarioMessage(message).Tokens;
			var complete = true;
			for (int i = 0; i < displayers.Count && i < tokens.NumLines(); ++i) {
				var line = tokens.GetLine(i);
				var plain = line.ToPlainText();
				var count = Mathf.Clamp(shown, 0, plain.Length);
				displayers[i].text = count == plain.Length ? line.ToRichText() : plain.Substring(0, count);
				shown -= count;
				complete &= count == plain.Length;
			}
			if (complete) {
				isFinished = true;
				if (OnTextDisplayed != null) {
					OnTextDisplayed();
				}
			}
		}

		void ICancelableAction.Cancel()
		{
			isFinished = true;
		}
	}
}
