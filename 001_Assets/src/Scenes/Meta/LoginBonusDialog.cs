using Priratix;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace Forest
{
	/// <summary>
	/// ログインボーナスのダイアログ. もらったマジックジェムの数を見せ, OK が押されるまで待つ.
	/// MainScene が UIRoot の "LoginBonus" に置く.
	/// </summary>
	public class LoginBonusDialog : MonoBehaviour, IAction
	{
		[SerializeField]
		Text gainText;

		[SerializeField]
		Button okButton;

		bool isOpened;

		/// <summary>
		/// OK が押されたかどうか.
		/// </summary>
		public bool IsFinished { get { return !isOpened; } }

		/// <summary>
		/// もらった数を見せる. OK が押されると終わる.
		/// </summary>
		public IAction Open( int gain )
		{
			gainText.text = gain.ToString();
			isOpened = true;
			SoundManager.Instance.PlaySE( "login_bonus" );
			return this;
		}

		void Awake()
		{
			okButton.onClick.AddListener( OnOk );
		}

		void OnOk()
		{
			if( !isOpened ) return;
			isOpened = false;
			SoundManager.Instance.PlaySE( "enter" );
		}
	}
}
