using UnityEngine;

namespace Forest
{
	/// <summary>
	/// ステータス計算式
	/// </summary>
	public static class StatusCalculator
	{
		/// <summary>
		/// 最大HP
		/// </summary>
		/// <param name="level"></param>
		/// <param name="hp1"></param>
		/// <param name="hp100"></param>
		/// <returns></returns>
		public static int CalcMaxHp(int level, int hp1, int hp100)
		{
			// Interpolates linearly between the level-1 and level-100 values. Multiplying before
			// dividing keeps precision, and integer division truncates toward zero. Example: hp1
			// 100, hp100 300, level 50 gives 100 + 200*50/100 = 200. Level 1 gives 102, not 100.
			// Level 100 gives exactly 300. The same formula is used for ATK, DEF and MDEF.
			return hp1 + (hp100 - hp1) * level / 100;
		}

		/// <summary>
		/// ATK
		/// </summary>
		/// <param name="level"></param>
		/// <param name="atk1"></param>
		/// <param name="atk100"></param>
		/// <returns></returns>
		public static int CalcAtk(int level, int atk1, int atk100)
		{
			return atk1 + (atk100 - atk1) * level / 100;
		}

		/// <summary>
		/// DEF
		/// </summary>
		/// <param name="level"></param>
		/// <param name="def1"></param>
		/// <param name="def100"></param>
		/// <returns></returns>
		public static int CalcDef(int level, int def1, int def100)
		{
			return def1 + (def100 - def1) * level / 100;
		}

		/// <summary>
		/// MDEF
		/// </summary>
		/// <param name="level"></param>
		/// <param name="mdef1"></param>
		/// <param name="mdef100"></param>
		/// <returns></returns>
		public static int CalcMDef(int level, int mdef1, int mdef100)
		{
			return mdef1 + (mdef100 - mdef1) * level / 100;
		}
	}
}
