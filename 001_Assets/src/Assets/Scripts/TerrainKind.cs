namespace Forest
{
	/// <summary>
	/// 地形の種類.
	/// </summary>
	public enum TerrainKind
	{
		Plain,
		Road,
		Swamp,
		Shallows,
		Lava,
		Ice,
		Barrier,
	}
}
