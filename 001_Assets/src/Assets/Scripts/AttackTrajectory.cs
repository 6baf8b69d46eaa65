namespace Forest
{
	/// <summary>
	/// 攻撃の軌道.
	/// </summary>
	public enum AttackTrajectory
	{
		None,
		Linear,
		Arch,
		Bolt,
		Put,
		Penetrate,
		LinearFix,
		ArchFix,
		All,
	}
}
