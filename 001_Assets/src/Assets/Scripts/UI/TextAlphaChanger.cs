/*
 * Keeps the alpha of a Text and of its Shadow and Outline effects in line with two serialized
 * sliders, also in edit mode. Start and OnValidate fetch the components and apply the alpha at
 * once. Update compares the sliders with the values last applied and reapplies only when one has
 * changed, so setting Alpha takes effect on the next Update.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Priratix;
using Text = UnityEngine.UI.Text;

namespace Forest
{
	[RequireComponent (typeof(Text))]
	[ExecuteInEditMode]
	[AddComponentMenu ("Forest/Text Alpha Changer")]
	public class TextAlphaChanger : MonoBehaviour
	{
		/// <summary>
		/// 透明度.
		/// </summary>
		[SerializeField, Range(0, 1)]
		float alpha = 1.0f;

		/// <summary>
		/// 影の透明度.
		/// </summary>
		[SerializeField, Range(0, 1)]
		float shadowAlpha = 1.0f;

		float prevAlpha;

		float prevShadowAlpha;

		Text text;

		Shadow[] shadows;

		Outline[] outlines;

		/// <summary>
		/// Gets or sets the alpha.
		/// </summary>
		/// <value>The alpha.</value>
		public float Alpha {
			get { return alpha; }
			set { alpha = value; }
		}

		/// <summary>
		/// Refresh this instance.
		/// </summary>
		[ContextMenu("Refresh")]
		public void Refresh()
		{
			text = this.GetComponent<Text> ();
			// Outline derives from Shadow, so this also returns the Outline components, which the
			// outline loop then sets to the same value.
			shadows = this.GetComponents<Shadow>();
			outlines = this.GetComponents<Outline>();
		}

		void Start() 
		{
			Refresh ();
			ChangeAlpha ();
			prevAlpha = alpha;
			prevShadowAlpha = shadowAlpha;
		}

		void Update()
		{
			if (text == null) {
				Refresh ();
			}

			if (prevAlpha != alpha || prevShadowAlpha != shadowAlpha) {
				ChangeAlpha ();
				prevAlpha = alpha;
				prevShadowAlpha = shadowAlpha;
			}
		}

		/// <summary>
		/// テキスト及びシャドウの透明度を設定
		/// </summary>
		void ChangeAlpha()
		{
			Color col = text.color;
			col.a = alpha;
			text.color = col;

			foreach (var shadow in shadows) 
			{
				col = shadow.effectColor;
				// The effect alpha scales with the text alpha: alpha 0.5 and shadowAlpha 0.8 give
				// 0.4.
				col.a = alpha * shadowAlpha;
				shadow.effectColor = col;
			}

			foreach (var outline in outlines) 
			{
				col = outline.effectColor;
				col.a = alpha * shadowAlpha;
				outline.effectColor = col;
			}
		}

		void OnValidate() 
		{
			Refresh ();
			ChangeAlpha ();
			prevAlpha = alpha;
			prevShadowAlpha = shadowAlpha;
		}
	}
}
