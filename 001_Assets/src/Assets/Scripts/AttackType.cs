namespace Forest
{
	/// <summary>
	/// 攻撃の種類.
	/// </summary>
	public enum AttackType
	{
		Physical,
		Magical,
		Extra,
		Heal,
		Fixed,
		FixedHeal,
	}
}
