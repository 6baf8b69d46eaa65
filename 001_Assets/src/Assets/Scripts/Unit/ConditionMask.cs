using System;

namespace Forest
{
	/// <summary>
	/// 状態の集合. 各ビットは 1 &lt;&lt; (int)<see cref="ConditionKind"/>.
	/// </summary>
	[Flags]
	public enum ConditionMask
	{
		None = 0,
		Poison = 1 << (int)ConditionKind.Poison,
		Fire = 1 << (int)ConditionKind.Fire,
		Regeneration = 1 << (int)ConditionKind.Regeneration,
		Binding = 1 << (int)ConditionKind.Binding,
		PitIn = 1 << (int)ConditionKind.PitIn,
		Paralysis = 1 << (int)ConditionKind.Paralysis,
		Stone = 1 << (int)ConditionKind.Stone,
		Ice = 1 << (int)ConditionKind.Ice,
		AtkBuff = 1 << (int)ConditionKind.AtkBuff,
		AtkDebuff = 1 << (int)ConditionKind.AtkDebuff,
		DefBuff = 1 << (int)ConditionKind.DefBuff,
		DefDebuff = 1 << (int)ConditionKind.DefDebuff,
		MDefBuff = 1 << (int)ConditionKind.MDefBuff,
		MDefDebuff = 1 << (int)ConditionKind.MDefDebuff,
		SpeedBuff = 1 << (int)ConditionKind.SpeedBuff,
		SpeedDebuff = 1 << (int)ConditionKind.SpeedDebuff,
		LongArch = 1 << (int)ConditionKind.LongArch,
		All = (1 << 17) - 1,
	}
}
