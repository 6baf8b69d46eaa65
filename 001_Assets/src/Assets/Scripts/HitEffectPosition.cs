namespace Forest
{
	/// <summary>
	/// 命中エフェクトの位置.
	/// </summary>
	public enum HitEffectPosition
	{
		Cell,
		Foot,
		Unit,
		Head,
	}
}
