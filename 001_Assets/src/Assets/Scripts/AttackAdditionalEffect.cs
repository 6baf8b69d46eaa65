namespace Forest
{
	/// <summary>
	/// 攻撃の追加効果.
	/// </summary>
	public enum AttackAdditionalEffect
	{
		None,
		Refresh,
		KnockBack,
		Paralysis,
		Stone,
		Ice,
		Bind,
		Hole,
		Regeneration,
		Poison,
		Fire,
		AtkBuff,
		AtkBuff2,
		AtkBuff3,
		DefBuff,
		DefBuff2,
		DefBuff3,
		MDefBuff,
		MDefBuff2,
		MDefBuff3,
		SpeedBuff,
		SpeedBuff2,
		SpeedBuff3,
		AtkDebuff,
		AtkDebuff2,
		AtkDebuff3,
		DefDebuff,
		DefDebuff2,
		DefDebuff3,
		MDefDebuff,
		MDefDebuff2,
		MDefDebuff3,
		SpeedDebuff,
		SpeedDebuff2,
		SpeedDebuff3,
		LongArch,
		HPDrain,
	}
}
