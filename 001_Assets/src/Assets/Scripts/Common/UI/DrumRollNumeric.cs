using UnityEngine;

namespace Forest
{
	/// <summary>
	/// 0 から目標の値まで 1 秒かけて数え上げる数値.
	/// </summary>
	public class DrumRollNumeric
	{
		private const float Duration = 1f;

		private int target;
		private float current;

		public DrumRollNumeric(int target)
		{
			this.target = target;
		}

		/// <summary>
		/// 今の値.
		/// </summary>
		public int CurrentValue
		{
			get { return (int)current; }
		}

		/// <summary>
		/// 毎フレーム呼ぶ.
		/// </summary>
		public void Update()
		{
			current = Mathf.Min(target, current + target * Time.unscaledDeltaTime / Duration);
		}
	}
}
