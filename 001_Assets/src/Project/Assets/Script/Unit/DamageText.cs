/*
 * Runs a damage popup over the given root object. The constructor gathers every child Image,
 * builds a one-second rise and a one-second fade to zero alpha, then registers itself with the
 * current coroutine processor. The popup counts as finished only once both tasks finish, and
 * Cancel stops both.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace Forest{
	/// <summary>
	/// 非常に簡易的なダメージに表示されるアクション.
	/// loadDataにまつわる処理はfactoryに任せてロジックを移植した
	/// </summary>
	public class DamegeAction : Priratix.IAction, Priratix.ICancelableAction, Priratix.ITask {
		/// <summary>
		/// ダメージテキストのエフェクト
		/// </summary>
		public  List<UnityEngine.UI.Image> images;
		/// <summary>
		/// ダメージテキストのルート
		/// </summary>
		public UnityEngine.GameObject gameObject;

		public GameObject root;

		Priratix.ITask moveTask;
		Priratix.ITask fadeTask;

		Vector3 beginOffset = new Vector3( 0, 8, 0 );
		Vector3 moveVector = new Vector3( 0, 30, 0 );
		Vector3 unitPosition;

		/// <summary>
		/// Creates a gameObject and setup.
		/// </summary>
		/// <param name="_root">Root.</param>
		/// <param name="color">Color.</param>
		/// <param name="position">Position.</param>
		public DamegeAction( GameObject _root, UnityEngine.Color color, Vector3 position ) {
			root = _root;
			images = new List<UnityEngine.UI.Image>( root.transform.GetComponentsInChildren<UnityEngine.UI.Image>() );
			gameObject = root;
			unitPosition = position;

			moveTask = new Priratix.Interpolation<Vector3>(
				from: new Vector3(),
				to: moveVector,
				duration: 1f,
				interpolater: Priratix.InterpolationAlgorithms.Vector3Lerp,
				callback: v => {
					// Each step re-anchors to the projected unit point before adding the rise
					// offset, so the text keeps tracking the unit if the camera moves.
					root.transform.position = BasePosition();
					root.transform.localPosition += v;
				}
			);

			fadeTask = new Priratix.Interpolation<Color>(
				from: color,
				to: new Color( color.r, color.g, color.b, 0f ),
				duration: 1f,
				interpolater: Priratix.InterpolationAlgorithms.ColorLerp,
				callback: c => EffectColor = c
			);

			Priratix.CoroutineProcessor.AppendTaskToCurrent( this );
		}

		/// <summary>
		/// キャラクタの上付近から表示される。
		/// </summary>
		/// <returns>The position.</returns>
		Vector3 BasePosition() {
			var cam = GlobalView.Instance.MainCamera;
			var uiCam = GlobalView.Instance.GUICamera;

			// Projects a point 8 units above the unit into screen space, then sets depth 10 so the
			// UI camera places it 10 units in front of itself.
			var pos = cam.WorldToScreenPoint( unitPosition + beginOffset );
			pos.z = 10; // 適当なところを浮かせよう
			// ビットが変なとこ立たないように座標をずらしてやる
			pos.x = Mathf.Floor( pos.x );
			pos.y = Mathf.Floor( pos.y );
			return uiCam.ScreenToWorldPoint( pos );
		}

		/// <summary>
		/// エフェクトの色セット
		/// </summary>
		/// <value>The color of the effect.</value>
		Color EffectColor {
			set {
				// Applies one color to every child image, so they all fade together.
				images.ForEach( image => image.color = value );
			}
		}

		public void Cancel()
		{
			moveTask.Cancel();
			fadeTask.Cancel();
		}
		public bool IsFinished {
			// Requires both the rise and the fade to have ended.
			get { return moveTask.IsFinished && fadeTask.IsFinished; }
		}
		public void Update() {
		}

	}

}
