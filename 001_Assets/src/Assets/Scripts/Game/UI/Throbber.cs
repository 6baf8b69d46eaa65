using UnityEngine;
using UnityEngine.UI;
using Priratix;

namespace Forest
{
	/// <summary>
	/// 読み込み中の表示 (画面を覆うスロバー).
	/// シーンに置かれたもの (GlobalView のビューの中).
	/// </summary>
	[RequireComponent(typeof(CanvasGroup))]
	public class Throbber : MonoBehaviour
	{
		/// <summary>閉じるときのフェード時間.</summary>
		private const float CloseTime = 0.2f;

		/// <summary>フェード中のタスク.</summary>
		private Interpolation<float> fade;

		/// <summary>
		/// インスタンスを取得する.
		/// </summary>
		public static Throbber Instance { get; private set; }

		/// <summary>
		/// 開いているかどうか.
		/// </summary>
		public bool IsOpened { get; private set; }

		/// <summary>
		/// 表示する.
		/// </summary>
		/// <param name="fadeTime">表示しきるまでの秒数.</param>
		public IAction Open(float fadeTime = 0f)
		{
			IsOpened = true;
			gameObject.SetActive(true);
			transform.SetAsLastSibling();
			return FadeTo(1f, fadeTime, null);
		}

		/// <summary>
		/// 閉じる.
		/// </summary>
		public IAction Close()
		{
			IsOpened = false;
			return FadeTo(0f, CloseTime, () => gameObject.SetActive(IsOpened));
		}

		private IAction FadeTo(float alpha, float time, System.Action onEnd)
		{
			if (fade != null && !fade.IsFinished)
			{
				fade.Cancel();
			}
			var group = GetComponent<CanvasGroup>();
			fade = new Interpolation<float>(group.alpha, alpha, time, InterpolationAlgorithms.FloatLerp, a => group.alpha = a);
			fade.UpdateIsUnscaled = true;
			if (onEnd == null)
			{
				return fade;
			}
			return new ActionListener(fade, () => onEnd());
		}

		void Awake()
		{
			Instance = this;
			GetComponent<CanvasGroup>().alpha = 0f;
			gameObject.SetActive(false);
		}
	}
}
