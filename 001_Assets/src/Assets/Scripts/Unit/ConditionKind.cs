namespace Forest
{
	/// <summary>
	/// ユニットの状態の種類. 値は <see cref="ConditionMask"/> のビット位置.
	/// </summary>
	public enum ConditionKind
	{
		Poison,
		Fire,
		Regeneration,
		Binding,
		PitIn,
		Paralysis,
		Stone,
		Ice,
		AtkBuff,
		AtkDebuff,
		DefBuff,
		DefDebuff,
		MDefBuff,
		MDefDebuff,
		SpeedBuff,
		SpeedDebuff,
		LongArch,
	}
}
