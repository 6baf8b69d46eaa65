using UnityEngine;
using UnityEngine.UI;
using Priratix;

namespace Forest
{
	/// <summary>
	/// レベル選択画面の土台. ガチャへの寄り道ボタンを持つ.
	/// </summary>
	public class LevelSelectMenu : MonoBehaviour
	{
		public enum MenuResult
		{
			None,
			Gacha,
		}

		[SerializeField]
		Button gachaButton;

		public MenuResult Result { get; private set; }

		/// <summary>
		/// ボタンが押されたかどうか.
		/// </summary>
		public bool IsFinished { get; private set; }

		/// <summary>
		/// ボタンを準備する. ガチャはレベル 1-1 を Normal でクリアすると使える.
		/// </summary>
		public void Setup()
		{
			Reset();
			gachaButton.onClick.AddListener(OnGacha);
			gachaButton.interactable = ScenarioEvent.GetLevelClearCount(1, 1) > 0;
		}

		public void Reset()
		{
			Result = MenuResult.None;
			IsFinished = false;
		}

		void OnGacha()
		{
			if (IsFinished)
			{
				return;
			}
			Result = MenuResult.Gacha;
			IsFinished = true;
			SoundManager.Instance.PlaySE("enter");
		}
	}
}
