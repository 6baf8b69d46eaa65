using UnityEngine;
using UnityEngine.UI;

namespace Forest
{
	/// <summary>
	/// 全シーン共通の表示物 (カメラ, ライト, UI のルートとキャンバス).
	/// シーンに置かれたもの (Resources のビュー GlobalView をホストが起動時に置く).
	/// </summary>
	public class GlobalView : MonoBehaviour
	{
		/// <summary>
		/// インスタンスを取得する.
		/// </summary>
		public static GlobalView Instance { get; private set; }

		/// <summary>
		/// ワールド座標をメインカメラのスクリーン座標にする.
		/// </summary>
		public static Vector3 WorldToScreenPoint(Vector3 position)
		{
			return Instance.MainCamera.WorldToScreenPoint(position);
		}

		/// <summary>メニューを置く UI のルート.</summary>
		public GameObject UIRoot { get { return uiRoot; } }

		/// <summary>背景のキャンバス.</summary>
		public Canvas BGCanvas { get { return bgCanvas; } }

		/// <summary>前面 (フェード, スロバー, ダイアログ) のキャンバス.</summary>
		public Canvas GUICanvas { get { return guiCanvas; } }

		/// <summary>3D を映すカメラ.</summary>
		public Camera MainCamera { get { return mainCamera; } }

		/// <summary>UI を映すカメラ.</summary>
		public Camera GUICamera { get { return guiCamera; } }

		/// <summary>メインのライト.</summary>
		public Light MainLight { get { return mainLight; } }

		[SerializeField]
		private GameObject uiRoot;

		[SerializeField]
		private Canvas bgCanvas;

		[SerializeField]
		private Canvas guiCanvas;

		[SerializeField]
		private Camera mainCamera;

		[SerializeField]
		private Camera guiCamera;

		[SerializeField]
		private Light mainLight;

		void Awake()
		{
			Instance = this;
		}
	}
}
