using UnityEngine;
using UnityEngine.UI;
using Priratix;
using Text = UnityEngine.UI.Text;

namespace Forest
{
	/// <summary>
	/// ロード中に見せるヒントのウィンドウ. メッセージの Texts[0] の 1 ページ目を本文とし, 画像を添える.
	/// OK が押されると閉じる (押せるのは interactable のときだけ).
	/// </summary>
	[RequireComponent(typeof(CanvasGroup))]
	public class TipsWindow : MonoBehaviour, IAction
	{
		[SerializeField]
		private Text body;

		/// <summary>画像を置く場所.</summary>
		[SerializeField]
		private Transform imageRoot;

		[SerializeField]
		private Button okButton;

		/// <summary>
		/// 開いているかどうか.
		/// </summary>
		public bool IsOpend { get; private set; }

		/// <summary>
		/// OK で閉じたかどうか.
		/// </summary>
		public bool IsFinished { get { return !IsOpend; } }

		/// <summary>
		/// OK を押せるかどうか.
		/// </summary>
		public bool interactable
		{
			set { GetComponent<CanvasGroup>().interactable = value; }
		}

		/// <summary>
		/// メッセージ label と画像を見せる.
		/// </summary>
		public void Open(string label, GameObject image, string[] values)
		{
			body.text = MessageManager.Instance.Messages[label].Texts[0].Tokens.GetPage(0).ToRichText(values);
			if (image != null)
			{
				image.transform.SetParent(imageRoot, false);
				image.SetActive(true);
			}
			IsOpend = true;
			SoundManager.Instance.PlaySE("open");
		}

		void Awake()
		{
			okButton.onClick.AddListener(OnOk);
		}

		private void OnOk()
		{
			if (!IsOpend || !GetComponent<CanvasGroup>().interactable)
			{
				return;
			}
			IsOpend = false;
			SoundManager.Instance.PlaySE("enter");
		}
	}
}
