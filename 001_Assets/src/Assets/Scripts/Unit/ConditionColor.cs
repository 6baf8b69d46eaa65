using UnityEngine;

namespace Forest
{
	/// <summary>
	/// 状態ごとのユニットの色. <see cref="Table"/> は <see cref="ConditionKind"/> の値で引く.
	/// </summary>
	public static class ConditionColor
	{
		/// <summary>
		/// 色の組.
		/// </summary>
		public struct ColorSet
		{
			public Color color;
			public Color emissionColor;
			public float emissionScale;

			public ColorSet(Color color, Color emissionColor, float emissionScale)
			{
				this.color = color;
				this.emissionColor = emissionColor;
				this.emissionScale = emissionScale;
			}
		}

		public static readonly ColorSet[] Table = {
			new ColorSet(new Color(0.7f, 0.4f, 1f), new Color(0.5f, 0f, 0.8f), 0.5f),	// Poison
			new ColorSet(new Color(1f, 0.5f, 0.3f), new Color(1f, 0.3f, 0f), 0.6f),	// Fire
			new ColorSet(new Color(0.6f, 1f, 0.6f), new Color(0.2f, 0.8f, 0.2f), 0.4f),	// Regeneration
			new ColorSet(new Color(0.6f, 0.5f, 0.4f), Color.black, 0f),	// Binding
			new ColorSet(new Color(0.5f, 0.4f, 0.3f), Color.black, 0f),	// PitIn
			new ColorSet(new Color(1f, 1f, 0.5f), new Color(0.8f, 0.8f, 0f), 0.4f),	// Paralysis
			new ColorSet(new Color(0.5f, 0.5f, 0.5f), Color.black, 0f),	// Stone
			new ColorSet(new Color(0.6f, 0.9f, 1f), new Color(0.3f, 0.6f, 1f), 0.5f),	// Ice
			new ColorSet(new Color(1f, 0.6f, 0.6f), new Color(1f, 0.2f, 0.2f), 0.3f),	// AtkBuff
			new ColorSet(new Color(0.7f, 0.5f, 0.5f), Color.black, 0f),	// AtkDebuff
			new ColorSet(new Color(0.6f, 0.6f, 1f), new Color(0.2f, 0.2f, 1f), 0.3f),	// DefBuff
			new ColorSet(new Color(0.5f, 0.5f, 0.7f), Color.black, 0f),	// DefDebuff
			new ColorSet(new Color(0.8f, 0.6f, 1f), new Color(0.6f, 0.2f, 1f), 0.3f),	// MDefBuff
			new ColorSet(new Color(0.6f, 0.5f, 0.7f), Color.black, 0f),	// MDefDebuff
			new ColorSet(new Color(0.6f, 1f, 1f), new Color(0.2f, 1f, 1f), 0.3f),	// SpeedBuff
			new ColorSet(new Color(0.5f, 0.7f, 0.7f), Color.black, 0f),	// SpeedDebuff
			new ColorSet(new Color(1f, 1f, 0.8f), new Color(1f, 1f, 0.4f), 0.3f),	// LongArch
		};
	}
}
