/*
 * Shows a fill level from 0 to 1 by scaling a child "gauge" object on X and Z. The shown value
 * eases toward the set value each frame so the gauge doesn't jump.
 */
using UnityEngine;
using Priratix;

namespace Forest
{
	/// <summary>
	/// 罠設置ゲージの制御.
	/// </summary>
	[ExecuteInEditMode]
	public class TrapBuildGauge : MonoBehaviour
	{
		/// <summary>
		/// 充填度.
		/// </summary>
		public float Value
		{
			get { return value; }
			set
			{
				// Clamped, so 1.4 stores 1; the Inspector bypasses this setter but is limited to
				// 0–1 there.
				this.value = Utility.Clamp(value, 0f, 1f);
			}
		}
		// Inspectorから調整できるようにシリアライズして保持
		[Range(0, 1)]
		[SerializeField]
		float value;

		// ゲージの色
		[SerializeField]
		Color color1;

		// ゲージの色(↑と少しだけ違う色)
		[SerializeField]
		Color color2;

		void Awake()
		{
			viewValue = value;
		}

		// 子オブジェクトの"gauge"を拡縮して、充填度を表す.
		// また、子以下のオブジェクトの色変更は、Updateで行う.
		// UI上ゲージを増減させやすくするため、アニメーションを補間させている.
		void Start()
		{
			gauge = transform.FindChild("gauge");
		}

		float viewValue;
		Transform gauge;

		void Update()
		{
			// ゲージが満タンになろうとする時に、もろ見えするのがイヤなので、ちょっとだけアニメーション
			viewValue = InterpolationAlgorithms.FloatLerp(viewValue, value, 0.1f);

			// 拡大比の適用
			gauge.localScale = new Vector3(viewValue, 1, viewValue);

			// マテリアルをキャッシュできていない場合、設定できず失敗する
			if (materialCache == null) { return; }

			// 色をサイクリックに補間してセット
			float t = Time.time % 1.0f;
			// Sine over a one-second cycle gives param in -1..1; for example, t=0.25 gives 1.
			float param = Mathf.Sin(t * Mathf.PI * 2);
			materialCache.SetColor("_TintColor", InterpolationAlgorithms.ColorLerp(
				color1, color2, param));
		}
		Material materialCache;
	}
}
