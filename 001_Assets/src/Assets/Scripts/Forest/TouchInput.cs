using System;
using UnityEngine;

namespace Forest
{
	/// <summary>
	/// 画面をなぞる操作 (スワイプ) とはじく操作 (フリック) を検出する. 引数は画面上の移動量.
	/// </summary>
	public class TouchInput : MonoBehaviour
	{
		/// <summary>スワイプとみなす移動量 (ピクセル).</summary>
		[SerializeField]
		private float swipeDistance = 40f;

		/// <summary>フリックとみなす時間 (秒).</summary>
		[SerializeField]
		private float flickTime = 0.2f;

		/// <summary>フリックとみなす移動量 (ピクセル).</summary>
		[SerializeField]
		private float flickDistance = 10f;

		private Vector2? begin;
		private float beginTime;
		private bool swiped;

		public event Action<TouchInput, Vector2> Swiped;

		public event Action<TouchInput, Vector2> Fricked;

		void Update()
		{
			if (Input.GetMouseButtonDown(0)) {
				begin = Input.mousePosition;
				beginTime = Time.unscaledTime;
				swiped = false;
				return;
			}
			if (begin == null) {
				return;
			}
			var delta = (Vector2)Input.mousePosition - begin.Value;
			if (Input.GetMouseButton(0)) {
				if (!swiped && delta.magnitude >= swipeDistance) {
					swiped = true;
					if (Swiped != null) {
						Swiped(this, delta);
					}
				}
				return;
			}
			if (!swiped && Time.unscaledTime - beginTime <= flickTime && delta.magnitude >= flickDistance && Fricked != null) {
				Fricked(this, delta);
			}
			begin = null;
		}
	}
}
