using System.Collections.Generic;
using Priratix;
using UnityEngine;
using UnityEngine.UI;

namespace Forest
{
	/// <summary>
	/// ショップのメニュー. 商品ごとのボタンを持ち, 押された商品 (ボタンの番号, シンボル) を結果とする.
	/// </summary>
	public class ShopMenu : MonoBehaviour
	{
		[SerializeField]
		List<Button> buttonList = new List<Button>();

		/// <summary>ボタンの順の商品シンボル.</summary>
		[SerializeField]
		List<string> symbols = new List<string>();

		public Tuple<int, string> Result { get; private set; }

		public bool IsFinished { get; private set; }

		public void Reset()
		{
			IsFinished = false;
			Result = new Tuple<int, string>( -1, null );
			UpdateButtonState();
		}

		/// <summary>
		/// 買い切りの商品 (banner_off) は買ってあれば押せなくする.
		/// </summary>
		public void UpdateButtonState()
		{
			for( int i = 0; i < symbols.Count; ++i )
			{
				buttonList[i].interactable = symbols[i] != "banner_off" || !UserDataManager.Instance.GetAlreadyOwnedPoff();
			}
		}

		void Awake()
		{
			for( int i = 0; i < buttonList.Count; ++i )
			{
				var callback = new ButtonCallback<int>() { Parameter = i };
				callback.OnClicked += OnSelected;
				buttonList[i].onClick.AddListener( callback.Callback );
			}
			Reset();
		}

		void OnSelected( int index )
		{
			if( IsFinished ) return;
			Result = new Tuple<int, string>( index, symbols[index] );
			IsFinished = true;
			SoundManager.Instance.PlaySE( "enter" );
		}
	}
}
