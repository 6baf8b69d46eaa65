namespace Forest
{
	/// <summary>
	/// 攻撃の特効. 3 つずつで 1 属性 (値 / 3 が UnitGroupMask の属性ビット, 値 % 3 が段階).
	/// </summary>
	public enum AttackSpecialEffect
	{
		Fire,
		Fire2,
		Fire3,
		Ice,
		Ice2,
		Ice3,
		Thunder,
		Thunder2,
		Thunder3,
		Saint,
		Saint2,
		Saint3,
	}
}
