using System;

using UnityEngine;
using UnityEngine.UI;

using Priratix;

namespace Forest
{
	/// <summary>
	/// パーティ編成メニュー.
	/// </summary>
	public class PartyOrganizeMenu : MonoBehaviour, IAction, IAction<PartyOrganizeMenu.MenuResult>
	{
		/// <summary>
		/// パーティ変更情報.
		/// </summary>
		public enum ChangeParty
		{
			Next, ///< 次のパーティ.
			Prev, ///< 前のパーティ.
		}
		
		/// <summary>
		/// 次のパーティへ.
		/// </summary>
		public event Action OnNextParty;
		
		/// <summary>
		/// 以前のパーティへ.
		/// </summary>
		public event Action OnPrevParty;
		
		/// <summary>
		/// パーティ編成画面終了の動作.
		/// </summary>
		public enum MenuResult
		{
			None, ///< まだ編成していません.
			OK,   ///< 編成を完了できました.
		}
		
		/// <summary>
		/// 編成の結果.
		/// </summary>
		private MenuResult result;
		
		/// <summary>
		/// 表示している編成番号の <see cref="NumericView"/>.
		/// </summary>
		[SerializeField]
		private NumericView teamNumber;
		
		/// <summary>
		/// 各項目の <see cref="CanvasGroup"/>.
		/// </summary>
		[SerializeField]
		private CanvasGroup group;
		
		/// <summary>
		/// OKボタンをクリックした場合.
		/// </summary>
		public void OnOKButtonPressed()
		{
			// Only the first press sets OK, so IsFinished stays true until Reset; later presses
			// still play the sound.
			if(result == MenuResult.None)
			{
				this.result = MenuResult.OK;
			}
			SoundManager.Instance.PlaySE("enter");
		}
		
		/// <summary>
		/// ボタンを有効にするか外部から指定できるようにします.
		/// </summary>
		public bool interactable
		{
			set
			{
				group.interactable = value;
			}
		}
		
		/// <summary>
		/// 終了しているか.
		/// 
		/// <see cref="OnOKButtonPressed"/> が呼ばれるまで終了しません.
		/// </summary>
		public bool IsFinished
		{
			get { return !(result == MenuResult.None); }
		}
		
		/// <summary>
		/// 編成の結果.
		/// 
		/// 終了を知りたい場合は <see cref="IsFinished"/> を使用して下さい.
		/// </summary>
		public MenuResult Result
		{
			get { return result; }
		}
		
		public void UpdateTeamNumber()
		{
			// CurrentPartyID is zero-based, so the shown number is one higher; ID 0 displays as 1.
			teamNumber.SetValue(() => UserDataManager.Instance.BasicInfo.CurrentPartyID + 1);
		}
		
		/// <summary>
		/// メニューの状態を初期化し、再利用可能にします.
		/// </summary>
		public void Reset()
		{
			// Returning to None makes IsFinished false again, so the same instance can wait for
			// another OK press.
			result = MenuResult.None;
		}
		
		/// <summary>
		/// 次へボタンが押された場合には、
		/// <see cref="OnNextParty"/> を呼び出します.
		/// </summary>
		public void OnNextPartyPressed()
		{
			// The handler is optional; the sound plays whether or not anyone is subscribed.
			if(OnNextParty != null)
			{
				OnNextParty();
			}

			SoundManager.Instance.PlaySE("enter");
		}
		
		/// <summary>
		/// 前へボタンが押された場合には、
		/// <see cref="OnPrevParty"/> を呼び出します.
		/// </summary>
		public void OnPrevPartyPressed()
		{
			if(OnPrevParty != null)
			{
				OnPrevParty();
			}

			SoundManager.Instance.PlaySE("enter");
		}
		
		/// <summary>
		/// パーティ番号の表示を設定します.
		/// </summary>
		void Awake()
		{
			teamNumber.SetValue(() => UserDataManager.Instance.BasicInfo.CurrentPartyID + 1);
		}
	}
}
