using System;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace Forest
{
	/// <summary>
	/// タイトル画面. 画面全体がボタンで, 押されると <see cref="Touched"/> を知らせる.
	/// </summary>
	public class TitleUI : MonoBehaviour
	{
		/// <summary>画面全体のボタン.</summary>
		[SerializeField]
		Button touchArea;

		/// <summary>「タッチしてスタート」の表示.</summary>
		[SerializeField]
		Text pressStartText;

		public event Action Touched;

		public Text PressStartText { get { return pressStartText; } }

		void Awake()
		{
			touchArea.onClick.AddListener( () => { if( Touched != null ) Touched(); } );
		}
	}
}
